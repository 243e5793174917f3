// Stand-in for Mono.Android: namespaces that the app imports before any of their types are used.
namespace Android.OS { internal class NamespaceAnchor { } }
namespace Android.Text { internal class NamespaceAnchor { } }
namespace Android.Runtime { internal class NamespaceAnchor { } }
namespace Android.Views { internal class NamespaceAnchor { } }
namespace Android.Widget { internal class NamespaceAnchor { } }
