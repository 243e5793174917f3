// Stand-in for Android.Content.Context: what an activity, a fragment's host and the application share.
namespace Android.Content
{
	public abstract class Context
	{
	}
}
