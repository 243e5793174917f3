// Stand-in for Android.Widget text views: TextView (text, hint, spans, TextChanged on every change), EditText,
// Button, CompoundButton/CheckBox (a click toggles), ProgressBar, DatePicker.
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
		string text = "";
		ISpanned spanned;

		public TextView(Context context) : base(context)
		{
		}

		public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

		public string Text
		{
			get => text;
			set => SetTextInternal(value, null);
		}

		public Java.Lang.ICharSequence TextFormatted
		{
			get => (Java.Lang.ICharSequence)spanned ?? new Java.Lang.String(text);
			set => SetTextInternal(value?.ToString(), value as ISpanned);
		}

		// The spans of the text (clickable spans and links) when it was set from a spanned text.
		internal ISpanned Spanned => spanned;

		public string Hint { get; set; }

		public IMovementMethod MovementMethod { get; set; }

		public float TextSize { get; private set; } = 14f * 2.625f;

		public Color CurrentTextColor { get; private set; }

		public Typeface Typeface { get; private set; } = Typeface.Default;

		public PaintFlags PaintFlags { get; set; }

		public void SetText(int resId)
		{
			Text = Context.Resources.GetString(resId);
		}

		public void SetText(string value, BufferType type)
		{
			Text = value;
		}

		public void SetTextSize(ComplexUnitType unit, float size)
		{
			TextSize = TypedValue.ApplyDimension(unit, size, Context.Resources.DisplayMetrics);
		}

		public void SetTextColor(Color color)
		{
			CurrentTextColor = color;
		}

		/// <summary>
		/// The style argument is ignored, while Android derives a styled typeface from it, so
		/// Typeface may differ there.
		/// </summary>
		public void SetTypeface(Typeface typeface, TypefaceStyle style)
		{
			Typeface = typeface;
		}

		void SetTextInternal(string value, ISpanned spans)
		{
			value ??= "";
			var before = text;
			BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(before, 0, before.Length, value.Length));
			text = value;
			spanned = spans;
			TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, before.Length, value.Length));
			// The argument is null here, unlike Android, which passes the view's editable text.
			AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(null));
		}

		public enum BufferType
		{
			Normal = 0,
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}
	}

	public class CompoundButton : Button
	{
		bool isChecked;
		IOnCheckedChangeListener listener;

		public CompoundButton(Context context) : base(context)
		{
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value)
					return;
				isChecked = value;
				listener?.OnCheckedChanged(this, value);
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public void Toggle()
		{
			Checked = !Checked;
		}

		public override bool PerformClick()
		{
			Toggle();
			base.PerformClick();
			return true;
		}

		public void SetOnCheckedChangeListener(IOnCheckedChangeListener value)
		{
			listener = value;
		}

		public interface IOnCheckedChangeListener : Android.Runtime.IJavaObject
		{
			void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked)
			{
				IsChecked = isChecked;
			}

			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context)
		{
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context)
		{
		}

		/// <summary>
		/// Values are stored as given, while Android clamps progress to the range 0 to Max.
		/// </summary>
		public int Progress { get; set; }

		public int SecondaryProgress { get; set; }

		public int Max { get; set; } = 100;

		public bool Indeterminate { get; set; }
	}

	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context) : base(context)
		{
		}

		public DateTime DateTime { get; set; } = DateTime.Today;
	}
}
