// Stand-in of the Android.Support namespaces the app names in `using` directives but takes no member from.
namespace Android.Support.V4.View { internal static class ViewCompat { } }
namespace Android.Support.V4.Widget { internal static class TextViewCompat { } }
namespace Android.Support.V4.Content.Res { internal static class ResourcesCompat { } }
namespace Android.Support.V7.Widget.Helper { internal class ItemTouchHelper { } }
namespace Android.Support.V4.Graphics.Drawable { public class IconCompat : Java.Lang.Object { } }
