// Stand-in for Android.Widget, Android.Webkit and Android.Text of Mono.Android: the widgets the app's
// layouts and code use, list views over adapters, toasts, the web view and Html.FromHtml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Text
{
	public interface ISpanned : Java.Lang.ICharSequence { }

	public class TextChangedEventArgs : EventArgs { }

	public static class Html
	{
		class Spanned : Java.Lang.Object, ISpanned
		{
			public string Text;
			public override string ToString() => Text;
		}

		/// <summary>The text without its tags and entities.</summary>
		public static ISpanned FromHtml(string source) =>
			new Spanned { Text = System.Net.WebUtility.HtmlDecode(Regex.Replace(source ?? string.Empty, "<[^>]*>", " ")).Trim() };
	}
}

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public enum ToastLength { Short = 0, Long = 1 }

	public class TextView : View
	{
		string text = string.Empty;

		public TextView(Context context) : base(context) { }

		public string Hint { get; set; }

		public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

		public string Text
		{
			get => text;
			set
			{
				text = value ?? string.Empty;
				TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs());
			}
		}

		public Java.Lang.ICharSequence TextFormatted
		{
			// Always null in this stub, unlike Android, which returns the view's current text as a
			// character sequence; setting it keeps only the plain string.
			get => null;
			set => Text = value?.ToString();
		}

		public enum BufferType { Normal = 0 }

		public void SetText(string text, BufferType type) => Text = text;
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { }

		public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
	}

	public class CompoundButton : Button
	{
		bool isChecked;

		public CompoundButton(Context context) : base(context) { }

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value)
					return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }

		public Android.Graphics.Bitmap Bitmap { get; private set; }

		public void SetImageBitmap(Android.Graphics.Bitmap bm) => Bitmap = bm;
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }

		public Orientation Orientation { get; set; }
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
	}

	public class DatePicker : FrameLayout
	{
		public DatePicker(Context context) : base(context) { }
	}

	public interface IListAdapter
	{
		int Count { get; }
		View GetView(int position, View convertView, ViewGroup parent);
		event EventHandler Changed;
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public event EventHandler Changed;
		public void NotifyDataSetChanged() => Changed?.Invoke(this, EventArgs.Empty);
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public class AdapterView : ViewGroup
	{
		public AdapterView(Context context) : base(context) { }

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { View = view; Position = position; Id = id; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	/// <summary>Builds a row view per adapter item, again when the adapter says its data changed.</summary>
	public class ListView : AdapterView
	{
		IListAdapter adapter;

		public ListView(Context context) : base(context) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;

		public IListAdapter Adapter
		{
			get => adapter;
			set
			{
				adapter = value;
				adapter.Changed += (s, e) => Rebuild();
				Rebuild();
			}
		}

		void Rebuild()
		{
			RemoveAllViews();
			// Builds every row at once and never passes a view to reuse, unlike Android's
			// ListView, which builds only the rows in view and hands recycled rows back as
			// convertView.
			for (var i = 0; i < adapter.Count; i++)
				AddView(adapter.GetView(i, null, this));
		}

		/// <summary>A tap on a row.</summary>
		public void PerformItemClick(int position) =>
			ItemClick?.Invoke(this, new ItemClickEventArgs(this, GetChildAt(position), position, position));
	}

	public class Toast : Java.Lang.Object
	{
		string text;

		/// <summary>
		/// Ignores the context and duration in this stub; Show prints the text through Host.Output
		/// instead of drawing a toast on screen as Android does.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

		public void Show() => Host.Output("toast: " + text);
	}
}

namespace Android.Webkit
{
	public class WebView : View
	{
		public WebView(Context context) : base(context) { }

		public string Url { get; private set; }

		/// <summary>
		/// Only records the address in this stub; Android's WebView goes on to fetch and render the
		/// page.
		/// </summary>
		public void LoadUrl(string url) => Url = url;

		/// <summary>The loaded page's text, tags left out: what a person reads on it.</summary>
		public string PageText()
		{
			if (Url == null || !Url.StartsWith("file://") || !File.Exists(Url.Substring(7)))
				return string.Empty;
			var html = Regex.Replace(File.ReadAllText(Url.Substring(7)), "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
			return Regex.Replace(Android.Text.Html.FromHtml(html).ToString(), "\\s+", " ");
		}
	}
}
