// Namespace of the plugin that callers import; no member of it is used.
namespace Plugin.Chat.Abstractions { class NamespaceAnchor { } }
