// Stand-in for aapt's resource table: maps the app's Resource.* ids to names, and reads strings, arrays,
// layouts, menus and drawables from the Resources folder copied to the output folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace AndroidHost
{
	/// <summary>
	/// Maps the app's Resource class constants to kinds and names, and back, by reflection. It also
	/// reads string and array values from Resources/values once, lazily and under a lock, and every
	/// public lookup calls Load first. Layout, menu and drawable files are found by resource folder
	/// name.
	/// </summary>
	public static class ResourceTable
	{
		static readonly object gate = new object();
		static Assembly app;
		static Dictionary<int, (string Kind, string Name)> byId;
		static Dictionary<(string, string), int> byName;
		static Dictionary<string, string> strings;
		static Dictionary<string, string[]> arrays;

		// Framework ids (Android.Resource.*).
		internal const int ContentId = 0x01020002;
		internal const int SimpleSpinnerItem = 0x01090008;
		internal const int SimpleSpinnerDropDownItem = 0x01090009;
		internal const int SimpleListItem1 = 0x01090003;

		public static string BaseDirectory => AppContext.BaseDirectory;

		public static string ResourcesDirectory => Path.Combine(BaseDirectory, "Resources");

		public static string AssetsDirectory => Path.Combine(BaseDirectory, "Assets");

		public static Assembly AppAssembly
		{
			get
			{
				Load();
				return app;
			}
		}

		public static string NameOf(int id)
		{
			Load();
			if (byId.TryGetValue(id, out var entry))
				return entry.Name;
			switch (id)
			{
				case ContentId: return "content";
				case SimpleSpinnerItem: return "simple_spinner_item";
				case SimpleSpinnerDropDownItem: return "simple_spinner_dropdown_item";
				case SimpleListItem1: return "simple_list_item_1";
			}
			return null;
		}

		public static string KindOf(int id)
		{
			Load();
			return byId.TryGetValue(id, out var entry) ? entry.Kind : null;
		}

		public static int IdOf(string kind, string name)
		{
			Load();
			if (name == null)
				return 0;
			if (byName.TryGetValue((kind.ToLowerInvariant(), name), out var id))
				return id;
			if (kind == "id" && name == "content")
				return ContentId;
			return 0;
		}

		public static string DrawableFile(int id)
		{
			Load();
			if (!byId.TryGetValue(id, out var entry) || (entry.Kind != "drawable" && entry.Kind != "mipmap"))
				return null;
			return FindFile(entry.Kind, entry.Name, ".png", ".jpg", ".jpeg", ".webp", ".xml");
		}

		public static string LayoutFile(int id)
		{
			Load();
			if (!byId.TryGetValue(id, out var entry) || entry.Kind != "layout")
				return null;
			return FindFile("layout", entry.Name, ".xml");
		}

		public static string MenuFile(int id)
		{
			Load();
			if (!byId.TryGetValue(id, out var entry) || entry.Kind != "menu")
				return null;
			return FindFile("menu", entry.Name, ".xml");
		}

		public static string GetString(int id)
		{
			Load();
			var name = NameOf(id);
			if (name == null || KindOf(id) != "string")
				throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
			return strings.TryGetValue(name, out var text) ? text : throw new Android.Content.Res.Resources.NotFoundException("String resource " + name + " is not in values/strings.xml");
		}

		public static string[] GetStringArray(int id)
		{
			Load();
			var name = NameOf(id);
			if (name == null || KindOf(id) != "array")
				throw new Android.Content.Res.Resources.NotFoundException("Array resource ID #0x" + id.ToString("x"));
			return arrays.TryGetValue(name, out var items) ? (string[])items.Clone() : throw new Android.Content.Res.Resources.NotFoundException("Array resource " + name + " is not in values/arrays.xml");
		}

		// A layout attribute value: literal text or a @string reference.
		public static string ResolveText(string value)
		{
			if (value == null)
				return null;
			if (value.StartsWith("@string/", StringComparison.Ordinal))
			{
				Load();
				var name = value.Substring(8);
				return strings.TryGetValue(name, out var text) ? text : throw new Android.Content.Res.Resources.NotFoundException("String resource " + name + " is not in values/strings.xml");
			}
			if (value.StartsWith("@android:string/", StringComparison.Ordinal))
				return value.Substring(16);
			return Unescape(value);
		}

		// "@+id/x", "@id/x", "@drawable/x", "@menu/x", "@array/x" → the Resource constant.
		public static int Reference(string value)
		{
			if (string.IsNullOrEmpty(value) || value[0] != '@')
				return 0;
			var slash = value.IndexOf('/');
			if (slash < 0)
				return 0;
			var kind = value.Substring(1, slash - 1).TrimStart('+');
			if (kind == "android:id")
				return value.Substring(slash + 1) == "content" ? ContentId : 0;
			var id = IdOf(kind, value.Substring(slash + 1));
			if (id == 0)
				throw new InvalidOperationException("layout reference " + value + " has no constant in the Resource class");
			return id;
		}

		static string FindFile(string kind, string name, params string[] extensions)
		{
			if (!Directory.Exists(ResourcesDirectory))
				return null;
			// The first matching folder in order of name length wins, so drawable is tried before
			// drawable-hdpi. Android picks the folder whose qualifiers best fit the device
			// configuration.
			foreach (var dir in Directory.GetDirectories(ResourcesDirectory).OrderBy(d => d.Length))
			{
				var folder = Path.GetFileName(dir);
				if (folder != kind && !folder.StartsWith(kind + "-", StringComparison.Ordinal))
					continue;
				foreach (var ext in extensions)
				{
					var path = Path.Combine(dir, name + ext);
					if (File.Exists(path))
						return path;
				}
			}
			return null;
		}

		static void Load()
		{
			if (byId != null)
				return;
			lock (gate)
			{
				if (byId != null)
					return;
				var ids = new Dictionary<int, (string, string)>();
				var names = new Dictionary<(string, string), int>();
				app = FindAppAssembly();
				if (app != null)
				{
					var designer = app.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
					var resource = app.GetType(designer.FullName, true);
					foreach (var nested in resource.GetNestedTypes())
					{
						var kind = nested.Name.ToLowerInvariant();
						foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
						{
							if (field.FieldType != typeof(int))
								continue;
							var value = (int)field.GetValue(null);
							ids[value] = (kind, field.Name);
							names[(kind, field.Name)] = value;
						}
					}
				}
				strings = new Dictionary<string, string>();
				arrays = new Dictionary<string, string[]>();
				var values = Path.Combine(ResourcesDirectory, "values");
				if (Directory.Exists(values))
				{
					foreach (var file in Directory.GetFiles(values, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
					{
						var root = XDocument.Load(file).Root;
						foreach (var e in root.Elements())
						{
							var name = (string)e.Attribute("name");
							if (name == null)
								continue;
							if (e.Name.LocalName == "string")
								strings[name] = Unescape(InnerText(e));
							else if (e.Name.LocalName == "string-array" || e.Name.LocalName == "array")
								arrays[name] = e.Elements("item").Select(i => ResolveItem(InnerText(i))).ToArray();
						}
					}
				}
				names.TrimExcess();
				byName = names;
				byId = ids;
			}
		}

		static string ResolveItem(string text)
		{
			if (text.StartsWith("@string/", StringComparison.Ordinal))
				return strings.TryGetValue(text.Substring(8), out var s) ? s : text;
			return Unescape(text);
		}

		static string InnerText(XElement e)
		{
			return string.Concat(e.Nodes().Select(n => n is XText t ? t.Value : n.ToString()));
		}

		internal static string Unescape(string text)
		{
			if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
				text = text.Substring(1, text.Length - 2);
			if (text.IndexOf('\\') < 0)
				return text;
			var sb = new StringBuilder();
			for (var i = 0; i < text.Length; i++)
			{
				var c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					var n = text[++i];
					sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
				}
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		static Assembly FindAppAssembly()
		{
			Assembly Find() => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>()?.IsApplication == true);
			var found = Find();
			if (found != null)
				return found;
			var path = Path.Combine(BaseDirectory, "LanleLio.Droid.dll");
			if (File.Exists(path))
			{
				try
				{
					Assembly.Load(AssemblyName.GetAssemblyName(path));
				}
				catch (Exception)
				{
					Assembly.LoadFrom(path);
				}
			}
			return Find();
		}
	}
}
