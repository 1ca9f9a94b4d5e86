// Stand-in: namespaces of the Android host that files import without using a member of them yet.
namespace Android { class NamespaceAnchor { } }
namespace Android.Bluetooth { class NamespaceAnchor { } }
namespace Android.Nfc { class NamespaceAnchor { } }
namespace Android.Runtime { class NamespaceAnchor { } }
namespace Android.Views { class NamespaceAnchor { } }
namespace Android.Widget { class NamespaceAnchor { } }
namespace Android.Media.Browse { class NamespaceAnchor { } }
namespace Java.Util { class NamespaceAnchor { } }
namespace AndroidX.Core.Content { class NamespaceAnchor { } }
