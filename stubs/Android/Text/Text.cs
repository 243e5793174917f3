// Stand-in for Android.Text: spanned text (SpannableString, Html.FromHtml keeping <a href> as URL spans),
// ClickableSpan/URLSpan (a click on a URL span opens the browser), LinkMovementMethod and the text event arguments.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics;

namespace Android.Text
{
	public enum SpanTypes
	{
		ExclusiveExclusive = 33,
	}

	public interface ISpanned : Java.Lang.ICharSequence
	{
	}

	public interface ISpannable : ISpanned
	{
	}

	public class SpannableString : Java.Lang.Object, ISpannable
	{
		readonly string text;
		internal readonly List<(Java.Lang.Object What, int Start, int End)> Spans = new List<(Java.Lang.Object, int, int)>();

		public SpannableString(string text)
		{
			this.text = text ?? "";
		}

		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			if (start < 0 || end > text.Length || start > end)
				throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") ends beyond length " + text.Length);
			Spans.Add((what, start, end));
		}

		public IEnumerator<char> GetEnumerator() => text.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => text.GetEnumerator();

		public override string ToString() => text;

		// The clickable spans with the text they cover, in text order.
		internal IEnumerable<(Style.ClickableSpan Span, string Text)> Links()
		{
			return Spans.Where(s => s.What is Style.ClickableSpan).OrderBy(s => s.Start).Select(s => ((Style.ClickableSpan)s.What, text.Substring(s.Start, s.End - s.Start)));
		}
	}

	public static class Html
	{
		/// <summary>
		/// Only &lt;a href&gt; becomes a span in this stub, and other tags give line breaks or
		/// nothing; Android's Html.fromHtml also adds style spans for tags such as &lt;b&gt; and
		/// &lt;i&gt;.
		/// </summary>
		public static ISpanned FromHtml(string source)
		{
			return Parse(source);
		}

		static ISpanned Parse(string source)
		{
			var text = new StringBuilder();
			var links = new List<(string Url, int Start, int End)>();
			var openLinks = new Stack<(string Url, int Start)>();
			foreach (Match m in Regex.Matches(source ?? "", @"<(/?)([a-zA-Z0-9]+)([^>]*)>|([^<]+)"))
			{
				if (m.Groups[4].Success)
				{
					text.Append(Regex.Replace(WebUtility.HtmlDecode(m.Groups[4].Value), @"\s+", " "));
					continue;
				}
				var closing = m.Groups[1].Value == "/";
				var tag = m.Groups[2].Value.ToLowerInvariant();
				switch (tag)
				{
					case "br":
						text.Append('\n');
						break;
					case "p":
					case "div":
					case "h1":
					case "h2":
					case "h3":
					case "h4":
					case "li":
						if (text.Length > 0 && text[text.Length - 1] != '\n')
							text.Append('\n');
						if (closing && tag == "p")
							text.Append('\n');
						break;
					case "a":
						if (!closing)
						{
							var href = Regex.Match(m.Groups[3].Value, "href\\s*=\\s*[\"']([^\"']*)[\"']");
							openLinks.Push((href.Success ? WebUtility.HtmlDecode(href.Groups[1].Value) : null, text.Length));
						}
						else if (openLinks.Count > 0)
						{
							var open = openLinks.Pop();
							if (open.Url != null)
								links.Add((open.Url, open.Start, text.Length));
						}
						break;
				}
			}
			var plain = text.ToString();
			var trimmed = plain.TrimEnd('\n', ' ');
			var result = new SpannableString(trimmed);
			foreach (var link in links)
			{
				if (link.Start < trimmed.Length)
					result.SetSpan(new Style.URLSpan(link.Url), link.Start, Math.Min(link.End, trimmed.Length), SpanTypes.ExclusiveExclusive);
			}
			return result;
		}
	}

	public class TextPaint : Paint
	{
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
		{
			Text = text;
			Start = start;
			BeforeCount = beforeCount;
			AfterCount = afterCount;
		}

		public IEnumerable<char> Text { get; }

		public int Start { get; }

		public int BeforeCount { get; }

		public int AfterCount { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable)
		{
			Editable = editable;
		}

		public IEditable Editable { get; }
	}

	public interface IEditable : Java.Lang.ICharSequence
	{
	}
}

namespace Android.Text.Style
{
	using Android.Views;

	public abstract class CharacterStyle : Java.Lang.Object
	{
	}

	public abstract class ClickableSpan : CharacterStyle
	{
		public abstract void OnClick(View widget);

		public virtual void UpdateDrawState(TextPaint ds)
		{
			// Only the underline is set here; Android's ClickableSpan also colors the text with
			// the paint's link color.
			ds.UnderlineText = true;
		}
	}

	public class URLSpan : ClickableSpan
	{
		public URLSpan(string url)
		{
			URL = url;
		}

		public string URL { get; }

		public override void OnClick(View widget)
		{
			AndroidHost.Phone.OpenOutside(URL);
		}
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod : Android.Runtime.IJavaObject
	{
	}

	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		public static IMovementMethod Instance { get; } = new LinkMovementMethod();
	}
}
