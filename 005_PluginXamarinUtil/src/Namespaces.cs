// Namespaces of the plugin that callers import; no member of them is used yet.
namespace Plugin.XamarinUtil.Text { class NamespaceAnchor { } }
namespace Plugin.XamarinUtil.Extensions { class NamespaceAnchor { } }
namespace Plugin.XamarinUtil.Core.Extensions.Logging { class NamespaceAnchor { } }
