// Stand-in for the phone itself (not Android API): the activity stack and its lifecycle, open dialogs and popup
// menus, toasts, the user's input (launcher commands) and the screen as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;

namespace AndroidHost
{
	/// <summary>
	/// Simulates the phone around the app with static shared state: lists of activities, dialogs,
	/// popup menus, toasts and snackbars, where the last entry of each list is the one in front.
	/// Start tears down any earlier session, resets the Looper and launches the app assembly's main
	/// launcher activity. Run clears the toasts and snackbars and executes one text command against
	/// the visible view tree. It then pumps the Looper and turns a returned error, the first new
	/// crash or a timeout into a single result string. Activity starts and finishes are posted to
	/// the Looper, so their lifecycle calls run during that pump. Screen renders the top activity,
	/// dialogs, popups, toasts and the last outside request as indented text.
	/// </summary>
	public static class Phone
	{
		static readonly List<Activity> activities = new List<Activity>();
		static readonly List<Dialog> dialogs = new List<Dialog>();
		static readonly List<PopupMenu> popups = new List<PopupMenu>();
		static readonly List<string> toasts = new List<string>();
		static readonly List<Snackbar> snackbars = new List<Snackbar>();

		// The top activity (null when the app has closed).
		public static Activity Top => activities.Count > 0 ? activities[activities.Count - 1] : null;

		// The open dialog in front (null when none).
		public static Dialog Dialog => dialogs.Count > 0 ? dialogs[dialogs.Count - 1] : null;

		public static PopupMenu Popup => popups.Count > 0 ? popups[popups.Count - 1] : null;

		public static void Start()
		{
			// The app's own files folder (SpecialFolder.Personal) always exists on a phone.
			System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
			Looper.Attach();
			foreach (var a in activities.ToList())
			{
				try
				{
					if (a.State == LifeState.Resumed)
						a.PerformPause();
					if (a.State == LifeState.Started)
						a.PerformStop();
					a.PerformDestroy();
				}
				catch (Exception)
				{
				}
			}
			activities.Clear();
			dialogs.Clear();
			popups.Clear();
			toasts.Clear();
			snackbars.Clear();
			Device.Opened.Clear();
			Looper.Reset();
			var app = ResourceTable.AppAssembly ?? throw new InvalidOperationException("no app assembly with [assembly: ResourceDesigner(IsApplication = true)] is loaded or in " + ResourceTable.BaseDirectory);
			var main = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
				?? throw new InvalidOperationException("no activity with [Activity(MainLauncher = true)] in " + app.GetName().Name);
			Application.Instance.StartActivity(new Intent(Application.Instance, main));
			Looper.Pump();
		}

		public static string Run(string commandLine)
		{
			Looper.Attach();
			toasts.Clear();
			snackbars.Clear();
			var crashes = Looper.Crashes.Count;
			string error;
			try
			{
				error = Execute((commandLine ?? "").Trim());
			}
			catch (Exception e)
			{
				Looper.Crashes.Add(e);
				error = null;
			}
			var idle = Looper.Pump();
			if (!string.IsNullOrEmpty(error))
				return error;
			if (Looper.Crashes.Count > crashes)
			{
				var e = Looper.Crashes[crashes];
				while (e is TargetInvocationException && e.InnerException != null)
					e = e.InnerException;
				return "error: the app crashed: " + e.GetType().Name + ": " + e.Message;
			}
			return idle ? "" : "error: the app is still busy after " + Looper.TimeLimit.TotalSeconds + " s";
		}

		static string Execute(string line)
		{
			if (line.Length == 0)
				return "";
			var parts = line.Split(new[] { ' ' }, 2);
			var command = parts[0].ToLowerInvariant();
			var rest = parts.Length > 1 ? parts[1].Trim() : "";
			string Arg(int index) => rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(index);
			string After(int words)
			{
				var s = rest;
				for (var i = 0; i < words; i++)
				{
					s = s.TrimStart();
					var space = s.IndexOf(' ');
					s = space < 0 ? "" : s.Substring(space + 1);
				}
				return s.Trim();
			}
			switch (command)
			{
				case "show":
					return "";
				case "back":
					Back();
					return "";
				case "camera":
					if (rest.Length == 0)
						return "error: camera needs a file path";
					Device.CameraFile = System.IO.Path.GetFullPath(rest);
					return System.IO.File.Exists(Device.CameraFile) ? "" : "error: no such file: " + rest;
				case "dialog":
					return PressDialog(rest);
				case "menu":
					return ChooseMenu(Arg(0));
				case "tap":
				{
					var n = Arg(1);
					if (n != null && !int.TryParse(n, out _))
						return "error: tap ID [N]: N must be a number";
					return Tap(Arg(0), n == null ? (int?)null : int.Parse(n, CultureInfo.InvariantCulture));
				}
				case "type":
				{
					var (view, error) = Find(Arg(0), 0);
					if (view == null)
						return error;
					if (!(view is EditText edit))
						return "error: " + Arg(0) + " is a " + view.GetType().Name + ", not an EditText";
					if (!edit.Enabled)
						return "error: " + Arg(0) + " is disabled";
					edit.RequestFocus();
					edit.Text = After(1);
					return "";
				}
				case "pick":
				{
					var (view, error) = Find(Arg(0), int.TryParse(Arg(2), out var k) ? k : 0);
					if (view == null)
						return error;
					if (!(view is AbsSpinner spinner))
						return "error: " + Arg(0) + " is a " + view.GetType().Name + ", not a Spinner";
					if (!int.TryParse(Arg(1), out var n) || n < 0 || n >= spinner.Count)
						return "error: pick " + Arg(0) + " N: N must be 0.." + (spinner.Count - 1);
					if (!spinner.Enabled)
						return "error: " + Arg(0) + " is disabled";
					spinner.SetSelection(n);
					return "";
				}
				case "touch":
				{
					var (view, error) = Find(Arg(0), 0);
					if (view == null)
						return error;
					if (!float.TryParse(Arg(1), NumberStyles.Float, CultureInfo.InvariantCulture, out var x) || !float.TryParse(Arg(2), NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
						return "error: touch ID X Y: X and Y must be numbers";
					view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, x, y, 0));
					view.DispatchTouchEvent(MotionEvent.Obtain(0, 100, MotionEventActions.Up, x, y, 0));
					return "";
				}
				case "link":
					return ClickLink(Arg(0), After(1));
				default:
					return "error: unknown command: " + command;
			}
		}

		// --- input -------------------------------------------------------------------------------------------

		static string Tap(string idName, int? n)
		{
			if (idName == null)
				return "error: tap needs a view id";
			var (view, error) = Find(idName, n is int k && !IsList(idName) ? k : 0);
			if (view == null && n is int c && Find(idName, 0).View is ViewGroup items && c < items.ChildCount)
				view = items.GetChildAt(c);
			if (view == null)
				return error;
			if (n is int index && view is AbsListView list)
			{
				if (index < 0 || index >= list.Count)
					return "error: " + idName + " has no item " + index;
				list.Render();
				list.PerformItemClick(list.GetChildAt(index), index, list.GetItemIdAtPosition(index));
				return "";
			}
			if (!view.Enabled)
				return "error: " + idName + " is disabled";
			view.PerformClick();
			return "";
		}

		static bool IsList(string idName)
		{
			var (view, _) = Find(idName, 0);
			return view is AbsListView;
		}

		static string PressDialog(string label)
		{
			var dialog = Dialog;
			if (dialog == null)
			{
				var snack = snackbars.LastOrDefault(s => s.ActionText != null && Same(s.ActionText, label));
				if (snack != null)
				{
					snack.Action?.Invoke(snack.View);
					return "";
				}
				return "error: no dialog is open";
			}
			foreach (var button in dialog.Buttons)
			{
				if (Same(button.Label, label))
				{
					dialog.Press(button.Which);
					return "";
				}
			}
			if (dialog.Items != null)
			{
				for (var i = 0; i < dialog.Items.Length; i++)
				{
					if (Same(dialog.Items[i], label))
					{
						dialog.PressItem(i);
						return "";
					}
				}
			}
			return "error: the dialog has no button \"" + label + "\"";
		}

		static bool Same(string a, string b)
		{
			return string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		static string ChooseMenu(string idName)
		{
			var id = ResourceTable.IdOf("id", idName ?? "");
			if (id == 0)
				return "error: unknown id: " + idName;
			var popup = Popup;
			if (popup != null)
			{
				var item = popup.Menu.FindItem(id);
				if (item == null)
					return "error: the open popup menu has no item " + idName;
				popup.Choose(item);
				return "";
			}
			foreach (var view in VisibleViews(Dialog?.ContentView).Concat(VisibleViews(Top?.DecorView)))
			{
				if (view.View is Google.Android.Material.Navigation.NavigationBarView nav && nav.Menu.FindItem(id) != null)
				{
					nav.SelectedItemId = id;
					return "";
				}
			}
			return "error: no open menu has an item " + idName;
		}

		static string ClickLink(string idName, string text)
		{
			var (view, error) = Find(idName, 0);
			if (view == null)
				return error;
			if (view is Android.Webkit.WebView web)
			{
				web.FollowLink(text);
				return "";
			}
			if (view is ViewGroup group)
			{
				var row = VisibleViews(group).Select(v => v.View).OfType<TextView>().FirstOrDefault(t => Same(t.Text, text));
				if (row == null)
					return "error: " + idName + " has no text \"" + text + "\"";
				row.PerformClick();
				return "";
			}
			if (!(view is TextView tv))
				return "error: " + idName + " is a " + view.GetType().Name + ", not a TextView or WebView";
			var links = (tv.Spanned as Android.Text.SpannableString)?.Links().ToList() ?? new List<(Android.Text.Style.ClickableSpan, string)>();
			var link = links.FirstOrDefault(l => l.Item2 == text);
			if (link.Item1 == null)
				link = links.FirstOrDefault(l => Same(l.Item2, text));
			if (link.Item1 == null)
				return "error: " + idName + " has no link \"" + text + "\"";
			link.Item1.OnClick(tv);
			return "";
		}

		// The n-th visible view with the id: in the open dialog first, then in the top activity.
		static (View View, string Error) Find(string idName, int n)
		{
			if (string.IsNullOrEmpty(idName))
				return (null, "error: missing view id");
			var id = ResourceTable.IdOf("id", idName);
			if (id == 0)
				return (null, "error: unknown id: " + idName);
			var dialogView = Dialog?.ContentView;
			var matches = VisibleViews(dialogView).Select(v => v.View).Where(v => v.Id == id).ToList();
			if (matches.Count == 0 && Dialog == null)
				matches = VisibleViews(Top?.DecorView).Select(v => v.View).Where(v => v.Id == id).ToList();
			if (matches.Count == 0)
				return (null, "error: no view " + idName + (Dialog != null ? " in the open dialog" : " on the screen"));
			if (n < 0 || n >= matches.Count)
				return (null, "error: only " + matches.Count + " views " + idName + " on the screen");
			return (matches[n], null);
		}

		public static void Back()
		{
			var popup = Popup;
			if (popup != null)
			{
				popup.Dismiss();
				return;
			}
			var dialog = Dialog;
			if (dialog != null)
			{
				if (dialog.Cancelable)
					dialog.Cancel();
				return;
			}
			Top?.OnBackPressed();
		}

		// --- what the app shows --------------------------------------------------------------------------------

		internal static void ShowDialog(Dialog dialog)
		{
			dialogs.Remove(dialog);
			dialogs.Add(dialog);
		}

		internal static void RemoveDialog(Dialog dialog)
		{
			dialogs.Remove(dialog);
		}

		internal static void ShowPopup(PopupMenu popup)
		{
			popups.Remove(popup);
			popups.Add(popup);
		}

		internal static void DismissPopup(PopupMenu popup)
		{
			popups.Remove(popup);
		}

		internal static void ShowSnackbar(Snackbar snackbar)
		{
			snackbars.Add(snackbar);
			toasts.Add(snackbar.Text + (snackbar.ActionText != null ? " [" + snackbar.ActionText + "]" : ""));
		}

		// The app asked the phone to open something outside the app (browser, another app).
		internal static void OpenOutside(string what)
		{
			Device.Opened.Add(what);
		}

		// --- activities -----------------------------------------------------------------------------------------

		internal static void StartActivity(Context from, Intent intent)
		{
			if (intent.Component == null)
			{
				var target = intent.Target ?? intent;
				// An intent without a component is only recorded as opened outside the app and
				// never throws here. Android instead throws ActivityNotFoundException when no
				// installed activity can handle an implicit intent.
				OpenOutside(target.Data?.ToString() ?? target.Action ?? intent.ToString());
				return;
			}
			if (!typeof(Activity).IsAssignableFrom(intent.Component))
				throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.Component.FullName);
			Looper.Post(() => Launch(intent));
		}

		static void Launch(Intent intent)
		{
			var type = intent.Component;
			var clearTop = (intent.Flags & ActivityFlags.ClearTop) != 0;
			var mode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? Android.Content.PM.LaunchMode.Multiple;
			var existing = activities.FindLastIndex(a => a.GetType() == type && !a.IsFinishing);
			// An existing instance is reused only for ClearTop or a SingleTask launch mode. A
			// SingleTop activity that is already on top gets a new instance here, unlike Android,
			// which delivers the intent to that top instance.
			if (existing >= 0 && (clearTop || mode == Android.Content.PM.LaunchMode.SingleTask))
			{
				var keep = mode != Android.Content.PM.LaunchMode.Multiple || (intent.Flags & ActivityFlags.SingleTop) != 0;
				var from = keep ? existing + 1 : existing;
				var top = Top;
				if (keep && from == activities.Count)
					return;
				top.PerformPause();
				var removed = activities.Skip(from).ToList();
				activities.RemoveRange(from, activities.Count - from);
				if (keep)
				{
					var again = activities[existing];
					// The new intent replaces Intent on the kept activity. In Android, getIntent
					// keeps returning the original intent until the activity calls setIntent.
					again.Intent = intent;
					again.PerformStart(true);
					again.PerformResume();
				}
				else
					Create(type, intent);
				foreach (var old in Enumerable.Reverse(removed))
					Destroy(old);
				return;
			}
			var below = Top;
			below?.PerformPause();
			Create(type, intent);
			below?.PerformStop();
		}

		static void Create(Type type, Intent intent)
		{
			Activity activity;
			try
			{
				activity = (Activity)Activator.CreateInstance(type);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
			activity.Intent = intent;
			activities.Add(activity);
			activity.PerformCreate();
			if (activity.IsFinishing)
				return;
			activity.PerformStart(false);
			activity.PerformResume();
		}

		internal static void Finish(Activity activity)
		{
			if (activity.IsFinishing)
				return;
			activity.IsFinishing = true;
			Looper.Post(() =>
			{
				var index = activities.IndexOf(activity);
				if (index < 0)
					return;
				var wasTop = index == activities.Count - 1;
				if (activity.State == LifeState.Resumed)
					activity.PerformPause();
				activities.RemoveAt(index);
				if (wasTop && Top != null)
				{
					Top.PerformStart(true);
					Top.PerformResume();
				}
				Destroy(activity);
			});
		}

		static void Destroy(Activity activity)
		{
			if (activity.State == LifeState.Resumed)
				activity.PerformPause();
			if (activity.State == LifeState.Started)
				activity.PerformStop();
			activity.IsFinishing = true;
			activity.PerformDestroy();
			dialogs.RemoveAll(d => d.Context == activity);
			// Every open popup menu is dropped when any activity is destroyed, even one below the
			// top. In Android, only a popup tied to the destroyed activity goes away.
			popups.Clear();
		}

		// --- the screen as text ---------------------------------------------------------------------------------

		public static string Screen()
		{
			var lines = new List<string>();
			var top = Top;
			if (top == null)
				lines.Add("(the app is closed)");
			else
			{
				lines.Add("== " + top.GetType().Name + (string.IsNullOrEmpty(top.Title) ? "" : ": " + top.Title));
				foreach (var (view, depth) in VisibleViews(top.DecorView).Skip(1))
					Describe(lines, view, depth - 1);
			}
			foreach (var dialog in dialogs)
			{
				lines.Add("== dialog: " + (dialog.Title ?? ""));
				if (!string.IsNullOrEmpty(dialog.Message))
					lines.Add("  " + Quote(dialog.Message));
				if (dialog.Items != null)
					foreach (var item in dialog.Items)
						lines.Add("  item " + Quote(item));
				foreach (var (view, depth) in VisibleViews(dialog.ContentView))
					Describe(lines, view, depth + 1);
				if (dialog.Buttons.Count > 0)
					lines.Add("  buttons: " + string.Join(" ", dialog.Buttons.OrderBy(b => -b.Which).Select(b => "[" + b.Label + "]")));
			}
			foreach (var popup in popups)
			{
				lines.Add("== popup menu");
				for (var i = 0; i < popup.Menu.Size(); i++)
					DescribeMenuItem(lines, popup.Menu.GetItem(i), 1, false);
			}
			foreach (var toast in toasts)
				lines.Add("toast: " + toast);
			if (Device.Opened.Count > 0)
				lines.Add("opened outside the app: " + Device.Opened[Device.Opened.Count - 1]);
			return string.Join("\n", lines);
		}

		static string Quote(string text)
		{
			return "\"" + (text ?? "").Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\"", "\\\"") + "\"";
		}

		// Visible views in tree order with their depth; of several fragment views in one container only the last
		// (the one on top) is shown, as the pushed screen covers the one below. In a FrameLayout or RelativeLayout
		// the last child that shows a fragment (itself, or the container holding it) covers the children before it.
		internal static IEnumerable<(View View, int Depth)> VisibleViews(View root)
		{
			if (root == null || root.Visibility != ViewStates.Visible)
				yield break;
			var stack = new Stack<(View, int)>();
			stack.Push((root, 0));
			while (stack.Count > 0)
			{
				var (view, depth) = stack.Pop();
				yield return (view, depth);
				if (!(view is ViewGroup group))
					continue;
				if (group is AbsListView list && list.RenderPending)
					list.Render();
				var children = group.Children.Where(c => c.Visibility == ViewStates.Visible).ToList();
				var fragmentViews = children.Where(c => c.Owner != null).ToList();
				if (fragmentViews.Count > 1)
					children = children.Where(c => c.Owner == null || c == fragmentViews[fragmentViews.Count - 1]).ToList();
				if (group is FrameLayout || group is RelativeLayout)
				{
					var cover = children.FindLastIndex(c => c.Owner != null || c is ViewGroup g && g.Children.Any(x => x.Owner != null && x.Visibility == ViewStates.Visible));
					if (cover > 0)
						children = children.Skip(cover).ToList();
				}
				for (var i = children.Count - 1; i >= 0; i--)
					stack.Push((children[i], depth + 1));
			}
		}

		static void Describe(List<string> lines, View view, int depth)
		{
			var indent = new string(' ', depth * 2);
			var parts = new List<string> { view.GetType().Name };
			var idName = view.Id > 0 ? ResourceTable.NameOf(view.Id) : null;
			if (idName != null)
				parts.Add("#" + idName);
			switch (view)
			{
				case CompoundButton cb:
					parts.Add(Quote(cb.Text));
					if (cb.Checked)
						parts.Add("[checked]");
					break;
				case TextView tv:
					if (tv.Text.Length > 0 || !(tv is EditText))
						parts.Add(Quote(tv.Text));
					if (tv.Text.Length == 0 && !string.IsNullOrEmpty(tv.Hint))
						parts.Add("hint " + Quote(tv.Hint));
					if (tv.Spanned is Android.Text.SpannableString spans)
					{
						var links = spans.Links().Select(l => Quote(l.Text)).ToList();
						if (links.Count > 0)
							parts.Add("links: " + string.Join(", ", links));
					}
					break;
				case AbsSpinner spinner:
					parts.Add("= " + Quote(spinner.SelectedItem?.ToString()));
					parts.Add("(" + spinner.Count + " items)");
					break;
				case Android.Webkit.WebView web:
					parts.Add("url " + (web.Url ?? "(none)"));
					if (web.Links == null)
						parts.Add("[not found]");
					else if (web.Url != null)
						parts.Add(Quote(web.Title) + (web.Links.Count > 0 ? " links: " + string.Join(", ", web.Links.Select(Quote)) : ""));
					break;
				case ImageView image:
					if (image.ImageResource != 0)
						parts.Add("image " + ResourceTable.NameOf(image.ImageResource));
					else if (image.ImageBitmap != null)
						parts.Add("image bitmap " + image.ImageBitmap.Width + "x" + image.ImageBitmap.Height);
					break;
				case VideoView video:
					parts.Add("video " + (video.VideoPath ?? "(none)") + (video.IsPlaying ? " [playing]" : ""));
					break;
				case DatePicker date:
					parts.Add("= " + date.DateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
					break;
				case ProgressBar progress:
					if (!progress.Indeterminate && progress.Progress > 0)
						parts.Add(progress.Progress + "/" + progress.Max);
					break;
				case AbsListView list:
					parts.Add("(" + list.Count + " items)");
					break;
				case AndroidX.AppCompat.Widget.Toolbar toolbar:
					if (toolbar.Title != null)
						parts.Add(Quote(toolbar.Title));
					break;
			}
			if (!view.Enabled)
				parts.Add("[disabled]");
			lines.Add(indent + string.Join(" ", parts));
			if (view is Google.Android.Material.Navigation.NavigationBarView nav)
			{
				for (var i = 0; i < nav.Menu.Size(); i++)
					DescribeMenuItem(lines, nav.Menu.GetItem(i), depth + 1, nav.Menu.GetItem(i).ItemId == nav.SelectedItemId);
			}
		}

		static void DescribeMenuItem(List<string> lines, IMenuItem item, int depth, bool selected)
		{
			if (!item.IsVisible)
				return;
			lines.Add(new string(' ', depth * 2) + "item #" + ResourceTable.NameOf(item.ItemId) + " " + Quote(item.TitleFormatted?.ToString()) + (selected ? " [selected]" : "") + (item.IsEnabled ? "" : " [disabled]"));
		}
	}
}

namespace Android.Content
{
	public class ActivityNotFoundException : Java.Lang.RuntimeException
	{
		public ActivityNotFoundException(string message) : base(message)
		{
		}
	}
}
