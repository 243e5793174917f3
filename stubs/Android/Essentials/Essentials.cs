// Stand-in for Xamarin.Essentials: the camera hands back the file the host was given (AndroidHost.Device.CameraFile),
// the cache is a real folder, the browser records what it was asked to open.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public static class Platform
	{
		public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
		{
		}
	}

	public static class FileSystem
	{
		public static string CacheDirectory
		{
			get
			{
				string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
				string dir = Path.Combine(home.Length > 0 ? home : Path.GetTempPath(), ".cache", "android-app");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
	}

	public class FileBase
	{
		public FileBase(string fullPath)
		{
			FullPath = fullPath;
			FileName = Path.GetFileName(fullPath);
			ContentType = ContentTypeOf(fullPath);
		}

		public string FullPath { get; }
		public string FileName { get; set; }
		public string ContentType { get; set; }

		public Task<Stream> OpenReadAsync()
		{
			return Task.FromResult<Stream>(new LocalFileStream(FullPath));
		}

		// The captured file is local: copying it is done when the copy returns, so the input that asked for it ends
		// with the app's work done (the looper cannot see a task nobody awaits).
		sealed class LocalFileStream : FileStream
		{
			public LocalFileStream(string path) : base(path, FileMode.Open, FileAccess.Read)
			{
			}

			public override Task CopyToAsync(Stream destination, int bufferSize, System.Threading.CancellationToken cancellationToken)
			{
				CopyTo(destination, bufferSize);
				return Task.CompletedTask;
			}
		}

		static string ContentTypeOf(string path)
		{
			switch (Path.GetExtension(path).ToLowerInvariant())
			{
				case ".jpg":
				case ".jpeg": return "image/jpeg";
				case ".png": return "image/png";
				case ".gif": return "image/gif";
				case ".webp": return "image/webp";
				case ".mp4": return "video/mp4";
				case ".3gp": return "video/3gpp";
				case ".mov": return "video/quicktime";
				case ".webm": return "video/webm";
				default: return "application/octet-stream";
			}
		}
	}

	public class FileResult : FileBase
	{
		public FileResult(string fullPath) : base(fullPath)
		{
		}
	}

	public class MediaPickerOptions
	{
	}

	public static class MediaPicker
	{
		public static Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null)
		{
			return Task.FromResult(Capture());
		}

		public static Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null)
		{
			return Task.FromResult(Capture());
		}

		// The camera app writes its own copy into the cache, so the app may delete what it gets without touching the host's file.
		static FileResult Capture()
		{
			string source = AndroidHost.Device.CameraFile;
			if (string.IsNullOrEmpty(source) || !File.Exists(source))
			{
				return null;
			}
			string dir = Path.Combine(FileSystem.CacheDirectory, "camera");
			Directory.CreateDirectory(dir);
			string copy = Path.Combine(dir, Path.GetFileName(source));
			if (Path.GetFullPath(source) != Path.GetFullPath(copy))
			{
				File.Copy(source, copy, true);
			}
			return new FileResult(copy);
		}
	}

	public enum BrowserLaunchMode
	{
		SystemPreferred = 0,
	}

	public static class Browser
	{
		public static Task OpenAsync(Uri uri)
		{
			return OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
		}

		public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
		{
			AndroidHost.Device.Opened.Add(uri.OriginalString);
			return Task.CompletedTask;
		}
	}

	public class FeatureNotSupportedException : NotSupportedException
	{
	}

	public class PermissionException : UnauthorizedAccessException
	{
	}
}
