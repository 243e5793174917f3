// Stand-in for Android.Views.LayoutInflater and MenuInflater: build view trees from Resources/layout/NAME.xml and
// menus from Resources/menu/NAME.xml (the attributes that the layouts use; the rest is ignored).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Widget;

namespace Android.Views
{
	public class LayoutInflater : Java.Lang.Object
	{
		static readonly Dictionary<string, Type> tagTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		LayoutInflater(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public static LayoutInflater From(Context context)
		{
			return new LayoutInflater(context);
		}

		/// <summary>
		/// When root is given but attachToRoot is false, Android still takes layout params from
		/// root; this stub ignores root then.
		/// </summary>
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var path = AndroidHost.ResourceTable.LayoutFile(resource);
			if (path == null)
				throw new Android.Content.Res.Resources.NotFoundException("layout " + (AndroidHost.ResourceTable.NameOf(resource) ?? "#0x" + resource.ToString("x")) + " not found in Resources/layout");
			var view = Build(XDocument.Load(path).Root);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		View Build(XElement element)
		{
			var type = TypeOf(element.Name.LocalName);
			View view;
			try
			{
				view = (View)Activator.CreateInstance(type, Context);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
			Apply(view, element);
			if (view is ViewGroup group)
			{
				foreach (var child in element.Elements())
					group.AddView(Build(child));
			}
			return view;
		}

		static Type TypeOf(string tag)
		{
			lock (tagTypes)
			{
				if (tagTypes.TryGetValue(tag, out var known))
					return known;
				var mine = typeof(View).Assembly;
				Type found = null;
				if (tag.IndexOf('.') < 0)
				{
					foreach (var ns in new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." })
					{
						found = mine.GetType(ns + tag, false, true);
						if (found != null)
							break;
					}
				}
				else
				{
					var name = tag.StartsWith("com.", StringComparison.OrdinalIgnoreCase) ? tag.Substring(4) : tag;
					found = mine.GetType(name, false, true);
					var app = AndroidHost.ResourceTable.AppAssembly;
					if (found == null && app != null)
						found = app.GetType(name, false, true) ?? app.GetType(tag, false, true);
				}
				// Android reports such a tag with an InflateException; this stub throws
				// InvalidOperationException instead.
				if (found == null || !typeof(View).IsAssignableFrom(found))
					throw new InvalidOperationException("layout tag <" + tag + "> names no stand-in view class");
				tagTypes[tag] = found;
				return found;
			}
		}

		static void Apply(View view, XElement element)
		{
			foreach (var attribute in element.Attributes())
			{
				var value = attribute.Value;
				switch (attribute.Name.LocalName)
				{
					case "id":
						view.Id = AndroidHost.ResourceTable.Reference(value);
						break;
					case "tag":
						view.Tag = value;
						break;
					case "visibility":
						view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
						break;
					case "enabled":
						view.Enabled = value != "false";
						break;
					case "text":
						if (view is TextView tv)
							tv.Text = AndroidHost.ResourceTable.ResolveText(value);
						break;
					case "hint":
						if (view is TextView th)
							th.Hint = AndroidHost.ResourceTable.ResolveText(value);
						break;
					case "checked":
						if (view is CompoundButton cb)
							cb.Checked = value == "true";
						break;
					case "src":
						if (view is ImageView iv)
							iv.SetImageResource(AndroidHost.ResourceTable.Reference(value));
						break;
					case "entries":
						if (view is AdapterView av)
							av.SetEntries(AndroidHost.ResourceTable.GetStringArray(AndroidHost.ResourceTable.Reference(value)));
						break;
					case "menu":
						if (view is Google.Android.Material.Navigation.NavigationBarView nav)
							new MenuInflater(view.Context).Inflate(AndroidHost.ResourceTable.Reference(value), nav.Menu);
						break;
				}
			}
		}
	}

	public interface IMenu : Android.Runtime.IJavaObject
	{
		int Size();

		IMenuItem GetItem(int index);

		IMenuItem FindItem(int id);

		IMenuItem Add(int groupId, int itemId, int order, string title);
	}

	public interface IMenuItem : Android.Runtime.IJavaObject
	{
		int ItemId { get; }

		Java.Lang.ICharSequence TitleFormatted { get; }

		bool IsVisible { get; }

		bool IsEnabled { get; }

		IMenuItem SetChecked(bool value);

		IMenuItem SetVisible(bool value);

		IMenuItem SetEnabled(bool value);
	}

	internal sealed class Menu : Java.Lang.Object, IMenu
	{
		internal readonly List<IMenuItem> Items = new List<IMenuItem>();

		public int Size() => Items.Count;

		public IMenuItem GetItem(int index) => Items[index];

		public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

		/// <summary>
		/// groupId and order are ignored, so items stay in insertion order, whereas Android sorts
		/// them by order.
		/// </summary>
		public IMenuItem Add(int groupId, int itemId, int order, string title)
		{
			var item = new AndroidX.AppCompat.View.Menu.MenuItemImpl(itemId, title);
			Items.Add(item);
			return item;
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

		public MenuInflater(Context context)
		{
		}

		public void Inflate(int menuRes, IMenu menu)
		{
			var path = AndroidHost.ResourceTable.MenuFile(menuRes);
			if (path == null)
				throw new Android.Content.Res.Resources.NotFoundException("menu " + AndroidHost.ResourceTable.NameOf(menuRes) + " not found in Resources/menu");
			// Items of a nested menu are flattened into this one menu, where Android would build a
			// SubMenu; checkable, checked and icon attributes are ignored here.
			foreach (var item in XDocument.Load(path).Root.Descendants().Where(e => e.Name.LocalName == "item"))
			{
				var id = AndroidHost.ResourceTable.Reference((string)item.Attribute(android + "id"));
				var added = menu.Add(0, id, 0, AndroidHost.ResourceTable.ResolveText((string)item.Attribute(android + "title") ?? ""));
				if ((string)item.Attribute(android + "visible") == "false")
					added.SetVisible(false);
				if ((string)item.Attribute(android + "enabled") == "false")
					added.SetEnabled(false);
			}
		}
	}
}

namespace AndroidX.AppCompat.View.Menu
{
	using Android.Views;

	public class MenuItemImpl : Java.Lang.Object, IMenuItem
	{
		string title;

		public MenuItemImpl(int id, string title)
		{
			ItemId = id;
			this.title = title;
		}

		public int ItemId { get; }

		public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(title);

		public bool IsChecked { get; private set; }

		public bool IsVisible { get; private set; } = true;

		public bool IsEnabled { get; private set; } = true;

		public IMenuItem SetChecked(bool value)
		{
			IsChecked = value;
			return this;
		}

		public IMenuItem SetVisible(bool value)
		{
			IsVisible = value;
			return this;
		}

		public IMenuItem SetEnabled(bool value)
		{
			IsEnabled = value;
			return this;
		}
	}
}
