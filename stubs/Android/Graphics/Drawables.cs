// Stand-in for Android.Graphics.Drawables: the app only imports the namespace.
namespace Android.Graphics.Drawables
{
	/// <summary>
	/// Has no members, unlike Android's Drawable.
	/// </summary>
	public abstract class Drawable : Java.Lang.Object
	{
	}
}
