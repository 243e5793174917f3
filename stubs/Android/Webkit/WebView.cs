// Stand-in for Android.Webkit: a WebView that records the URL it shows and follows links through its WebViewClient
// (nothing is rendered; of an asset page it reads the title and the links).
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;

namespace Android.Webkit
{
	public enum ClientError
	{
		FileNotFound = -14,
	}

	public interface IWebResourceRequest : Android.Runtime.IJavaObject
	{
		Android.Net.Uri Url { get; }
	}

	internal sealed class WebResourceRequest : Java.Lang.Object, IWebResourceRequest
	{
		internal WebResourceRequest(string url)
		{
			Url = Android.Net.Uri.Parse(url);
		}

		public Android.Net.Uri Url { get; }
	}

	public class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }

		public bool BuiltInZoomControls { get; set; }

		public void SetSupportZoom(bool support)
		{
		}
	}

	public class WebViewClient : Java.Lang.Object
	{
		public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
		{
#pragma warning disable CS0618
			return ShouldOverrideUrlLoading(view, request.Url.ToString());
#pragma warning restore CS0618
		}

		[System.Obsolete("deprecated")]
		public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
		{
			return false;
		}

		public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
		{
		}

		public virtual void OnPageFinished(WebView view, string url)
		{
		}

		[System.Obsolete("deprecated")]
		public virtual void OnReceivedError(WebView view, [Android.Runtime.GeneratedEnum] ClientError errorCode, string description, string failingUrl)
		{
		}
	}

	public class WebView : Android.Widget.FrameLayout
	{
		WebViewClient client;

		public WebView(Context context) : base(context)
		{
		}

		public WebSettings Settings { get; } = new WebSettings();

		public string Url { get; private set; }

		// The page's <title>, else its URL.
		public string Title { get; private set; }

		// The link targets of an asset page; null when the page is missing.
		internal List<string> Links { get; private set; } = new List<string>();

		public void SetWebViewClient(WebViewClient value)
		{
			client = value;
		}

		public void LoadUrl(string url)
		{
			Url = url;
			Title = url;
			Links = new List<string>();
			const string assets = "file:///android_asset/";
			if (url != null && url.StartsWith(assets))
			{
				var path = System.IO.Path.Combine(AndroidHost.ResourceTable.AssetsDirectory, url.Substring(assets.Length));
				if (!System.IO.File.Exists(path))
				{
					Links = null;
#pragma warning disable CS0618
					client?.OnReceivedError(this, ClientError.FileNotFound, "net::ERR_FILE_NOT_FOUND", url);
#pragma warning restore CS0618
					return;
				}
				var html = System.IO.File.ReadAllText(path);
				var title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.Singleline);
				if (title.Success)
					Title = System.Net.WebUtility.HtmlDecode(title.Groups[1].Value.Trim());
				Links = Regex.Matches(html, "href=\"([^\"]*)\"").Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToList();
			}
			client?.OnPageStarted(this, url, null);
			client?.OnPageFinished(this, url);
		}

		// A link in the page is followed (relative to the page): the client may take it (true); otherwise the page is loaded here.
		internal void FollowLink(string url)
		{
			if (Url != null && System.Uri.TryCreate(Url, System.UriKind.Absolute, out var page) && !System.Uri.TryCreate(url, System.UriKind.Absolute, out _))
				url = new System.Uri(page, url).AbsoluteUri;
			var request = new WebResourceRequest(url);
			if (client != null && client.ShouldOverrideUrlLoading(this, request))
				return;
			LoadUrl(url);
		}
	}
}
