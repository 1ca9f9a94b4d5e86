// Stand-in: namespaces of the Android host that files import without using a member of them yet.
namespace Android.Nfc { class NamespaceAnchor { } }
namespace Android.Media.Browse { class NamespaceAnchor { } }
