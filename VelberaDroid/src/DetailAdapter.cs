/*
 * Lists one product's info entries, each as an image, a local HTML page or a title and subtitle
 * text row. GetInfo filters the product's key/value pairs against the shown groups in
 * Global.Settings and is rebuilt on every access. Each ElementAt(position) indexes into that fresh
 * dictionary, so ItemCount, GetItemViewType and OnBindViewHolder must all see the same settings
 * and product data. The view type picks both the layout and the holder class, and each holder
 * sends taps back through OnClick to ItemClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Webkit;
using Android.OS;
using Android.Views;
using Android.Runtime;

using Java.Lang;
using Java.Util;

using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.Design.Widget;
using Android.Net;

namespace Velbera.Droid
{
	public class DetailAdapter : RecyclerView.Adapter
	{
		AppCompatActivity context;

		ItemProduct item;

		public DetailAdapter(AppCompatActivity context, ItemProduct item)
		{
			this.context = context;
			// The constructor fills in any missing Global.Settings and SettingsShows so GetInfo
			// can query them without null checks.
			this.item = item;

			if (Global.Settings == null)
			{
				Global.Settings = new ItemSettings();
			}

			if (Global.Settings.SettingsShows == null)
			{
				Global.Settings.SettingsShows = new List<ItemSettingsShow>();
			}
		}

		public event EventHandler<int> ItemClick;

		private Dictionary<string, string> GetInfo
		{
			get
			{
				// Without a SettingsInfoProduct entry, an empty shown list is used, so only
				// urlpic, urlhtml and urlhtml2 entries survive the settings filter.
				var itemShow = Global.Settings.SettingsShows.FirstOrDefault(x => x.TypeView == ItemSettingsShowType.SettingsInfoProduct);
				if (itemShow == null)
				{
					itemShow = new ItemSettingsShow() { Items = new List<ItemSettingsShowCell>() };
				}

				// Keys "reklama" and "id" are never displayed. For example, {id:"7", vendor:"x",
				// urlpic:"a.jpg", color:""} with vendor shown keeps vendor and urlpic, giving two
				// rows.
				var dataTemp = item.Info.Where(x => !string.IsNullOrEmpty(x.Value) && x.Key != "reklama" && x.Key != "id");

				// проверка на реальные данные
				dataTemp = dataTemp.Where(x => (x.Key == "urlpic" && !string.IsNullOrEmpty(x.Value) && !string.IsNullOrWhiteSpace(x.Value))
					|| (x.Key == "urlhtml" && !string.IsNullOrEmpty(x.Value) && !string.IsNullOrWhiteSpace(x.Value))
					|| (x.Key == "urlhtml2" && !string.IsNullOrEmpty(x.Value) && !string.IsNullOrWhiteSpace(x.Value))
					|| x.Key != null);

				// настройки
				dataTemp = dataTemp.Where(x => itemShow.Items.Where(y => y.IsShow).Select(y => y.groupType).Contains(x.Key) || x.Key == "urlpic" || x.Key == "urlhtml" || x.Key == "urlhtml2");

				// заполнены поля
				dataTemp = dataTemp.Where(x => !string.IsNullOrEmpty(x.Value) && !string.IsNullOrWhiteSpace(x.Value));

				// ToDictionary throws if two remaining entries share a key.
				return dataTemp.ToDictionary(x => x.Key, x => x.Value);
			}
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			// The layout is picked by the same view-type numbers as the switch below: 1 for the
			// image card, 2 for the web card, and anything else for the text card.
			View itemView = LayoutInflater.From(parent.Context).
						Inflate(viewType == 1 ? Resource.Layout.cardDetailImage : viewType == 2 ? Resource.Layout.cardDetailWeb : Resource.Layout.cardDetail, parent, false);

			switch (viewType)
			{
				case 1:
					return new DetailImageHolder(itemView, OnClick);
				case 2:
					return new DetailWebHolder(itemView, OnClick);
				default:
					return new DetailHolder(itemView, OnClick);
			}
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var viewType = GetItemViewType(position);
			if (viewType == 1)
			{
				// Replace the contents of the view with that element
				var imageHolder = holder as DetailImageHolder;

				// The entry's value is passed to DataFile.LoadImage as the image location.
				imageHolder.Image.SetImageBitmap(DataFile.LoadImage(GetInfo.ElementAt(position).Value));
			}
			else if (viewType == 2)
			{
				var webHolder = holder as DetailWebHolder;

				// HTML entries are file names under the "pia" folder inside DataFile.path.
				var pathFile = System.IO.Path.Combine(System.IO.Path.Combine(DataFile.path, "pia"), GetInfo.ElementAt(position).Value);
				// When the file is missing, a blank page replaces whatever the recycled WebView showed.
				if (DataFile.FileExists(pathFile))
				{
					webHolder.webview.LoadUrl("file://" + pathFile);
				}
				else
				{
					webHolder.webview.LoadUrl("about:blank");
				}
			}
			else
			{
				// Replace the contents of the view with that element
				var detailHolder = holder as DetailHolder;

				if (Global.DataBaseSettings != null)
				{
					// The title is the display name of the field whose Id equals the key, or the key
					// when no field has it.
					detailHolder.Title.Text = Global.DataBaseSettings.Fields.Field.FirstOrDefault(x => x.Id == GetInfo.ElementAt(position).Key)?.Name ?? GetInfo.ElementAt(position).Key;
				}
				else
				{
					detailHolder.Title.Text = GetInfo.ElementAt(position).Key;
				}

				// The subtitle is cleared first, so a recycled holder shows nothing when no option
				// matches below.
				detailHolder.TitleSub.Text = string.Empty;

				// For "new", "vendor" and "resolution", the value is an option code, and the
				// subtitle shows the Text of the option whose Val equals it, passed through
				// UppercaseFirst. Any other key shows the raw value.
				if (GetInfo.ElementAt(position).Key == "new" || (GetInfo.ElementAt(position).Key == "vendor" || GetInfo.ElementAt(position).Key == "resolution"))
				{
					if (Global.DataBaseSettings != null && Global.DataBaseSettings.Fields != null && Global.DataBaseSettings.Fields.Field != null && GetInfo != null)
					{
						if (GetInfo.ElementAt(position).Key != null && Global.DataBaseSettings.Fields.Field.FirstOrDefault(x => x.Id == GetInfo.ElementAt(position).Key) != null)
						{

							if (GetInfo.ElementAt(position).Value != null && Global.DataBaseSettings.Fields.Field.FirstOrDefault(x => x.Id == GetInfo.ElementAt(position).Key).Options.Option.FirstOrDefault(x => x.Val == GetInfo.ElementAt(position).Value) != null)
							{
								detailHolder.TitleSub.Text = Global.DataBaseSettings.Fields.Field.FirstOrDefault(x => x.Id == GetInfo.ElementAt(position).Key).Options.Option.FirstOrDefault(x => x.Val == GetInfo.ElementAt(position).Value).Text.UppercaseFirst();
							}
						}
					}
				}
				else
				{
					detailHolder.TitleSub.Text = GetInfo.ElementAt(position).Value.UppercaseFirst();
				}
			}
		}

		public override int ItemCount
		{
			get
			{
				if (item == null)
				{
					return 0;
				}

				// Returns zero when there is no product, so an adapter built with a null item
				// shows an empty list.
				if (GetInfo == null)
				{
					return 0;
				}

				return GetInfo.Count;
			}
		}

		void OnClick(int position)
		{
			if (ItemClick != null)
			{
				ItemClick(this, position);
			}
		}

		public override int GetItemViewType(int position)
		{
			if (GetInfo.ElementAt(position).Key == "urlpic")
			{
				return 1;
			}
			else if (GetInfo.ElementAt(position).Key == "urlhtml" || GetInfo.ElementAt(position).Key == "urlhtml2")
			{
				return 2;
			}
			// Keys other than the three URL keys fall back to the base type and so reach the
			// default DetailHolder.
			return base.GetItemViewType(position);
		}
	}

	public class DetailHolder : RecyclerView.ViewHolder
	{
		public TextView Title { get; private set; }

		public TextView TitleSub { get; private set; }

		public DetailHolder(View itemView, Action<int> listener): base(itemView)
		{
			Title = itemView.FindViewById<TextView>(Resource.Id.title);
			TitleSub = itemView.FindViewById<TextView>(Resource.Id.titlesub);

			// Position is read at tap time, so the reported index follows the row the holder
			// currently shows.
			itemView.Click += (sender, e) => listener(Position);
		}
	}

	public class DetailImageHolder : RecyclerView.ViewHolder
	{
		public ImageView Image { get; private set; }

		public DetailImageHolder(View itemView, Action<int> listener) : base(itemView)
		{
			Image = itemView.FindViewById<ImageView>(Resource.Id.image);

			itemView.Click += (sender, e) => listener(Position);
		}
	}

	public class DetailWebHolder : RecyclerView.ViewHolder
	{
		public WebView webview { get; private set; }

		public DetailWebHolder(View itemView, Action<int> listener) : base(itemView)
		{
			webview = itemView.FindViewById<WebView>(Resource.Id.webView);
			
			itemView.Click += (sender, e) => listener(Position);
		}
	}
}
