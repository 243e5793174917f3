// Stand-in for Android.App.Dialog and Android.App.AlertDialog (and the base of AndroidX's AlertDialog): a dialog with
// title, message, buttons whose handlers run when pressed, and its own views; shown dialogs are listed by the phone.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		View content;

		public Dialog(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public string Title { get; set; }

		public string Message { get; set; }

		internal List<(string Label, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons { get; } = new List<(string, int, EventHandler<DialogClickEventArgs>)>();

		internal string[] Items { get; set; }

		internal EventHandler<DialogClickEventArgs> ItemHandler { get; set; }

		public bool IsShowing { get; private set; }

		public bool Cancelable { get; private set; } = true;

		public event EventHandler DismissEvent;

		public event EventHandler CancelEvent;

		public event EventHandler ShowEvent;

		internal View ContentView => content;

		// The dialog fragment that shows this dialog, if any.
		internal AndroidX.Fragment.App.DialogFragment Fragment { get; set; }

		public void SetContentView(View view)
		{
			content = view;
		}

		public void SetCancelable(bool value)
		{
			Cancelable = value;
		}

		/// <summary>
		/// Ignored in this stub, whereas on Android it decides whether a touch outside the dialog's
		/// window cancels it.
		/// </summary>
		public void SetCanceledOnTouchOutside(bool value)
		{
		}

		public virtual void Show()
		{
			if (IsShowing)
				return;
			IsShowing = true;
			AndroidHost.Phone.ShowDialog(this);
			ShowEvent?.Invoke(this, EventArgs.Empty);
		}

		public virtual void Dismiss()
		{
			if (!IsShowing)
				return;
			IsShowing = false;
			AndroidHost.Phone.RemoveDialog(this);
			DismissEvent?.Invoke(this, EventArgs.Empty);
		}

		public void Cancel()
		{
			if (!IsShowing)
				return;
			CancelEvent?.Invoke(this, EventArgs.Empty);
			Dismiss();
		}

		// The user presses the button: its handler runs, then the dialog closes (as AlertController does).
		internal void Press(int which)
		{
			foreach (var button in Buttons)
			{
				if (button.Which != which)
					continue;
				button.Handler?.Invoke(this, new DialogClickEventArgs(which));
				Dismiss();
				return;
			}
		}

		internal void PressItem(int index)
		{
			ItemHandler?.Invoke(this, new DialogClickEventArgs(index));
			Dismiss();
		}

		// What both AlertDialog builders share.
		internal static void SetButton(Dialog d, int which, string label, EventHandler<DialogClickEventArgs> handler)
		{
			d.Buttons.RemoveAll(b => b.Which == which);
			d.Buttons.Add((label, which, handler));
			d.Buttons.Sort((a, b) => a.Which.CompareTo(b.Which));
		}
	}

	public class AlertDialog : Dialog
	{
		public const int ButtonPositive = -1;
		public const int ButtonNegative = -2;
		public const int ButtonNeutral = -3;

		public AlertDialog(Context context) : base(context)
		{
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder(Context context)
			{
				dialog = new AlertDialog(context);
			}

			public Builder SetTitle(string title)
			{
				dialog.Title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				dialog.Message = message;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				SetButton(dialog, ButtonPositive, text, handler);
				return this;
			}

			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				SetButton(dialog, ButtonNegative, text, handler);
				return this;
			}

			/// <summary>
			/// Returns the same dialog on every call, whereas Android's builder makes a new dialog
			/// each time.
			/// </summary>
			public AlertDialog Create()
			{
				return dialog;
			}
		}
	}
}
