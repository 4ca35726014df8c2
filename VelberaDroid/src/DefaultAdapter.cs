/*
 * Shows a list of strings in a RecyclerView and reports taps as item positions. OnCreateViewHolder
 * builds a DefaultNormalHolder for every row from one card layout and hands it the adapter's
 * OnClick. The holder's click handler passes the row's current position back, and OnClick forwards
 * it to ItemClick subscribers. Callers may replace Items at any time and then call
 * NotifyDataSetChanged.
 */
using System;
using System.Collections.Generic;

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

namespace Velbera.Droid
{
	public class DefaultAdapter : RecyclerView.Adapter
	{
		Android.Support.V7.App.AppCompatActivity context;

		/// <summary>
		/// Public so a fragment can swap the list on resume; a null list yields zero rows.
		/// </summary>
		public List<string> Items;

		public DefaultAdapter(Android.Support.V7.App.AppCompatActivity context, List<string> items)
		{
			this.context = context;

			this.Items = items;
		}

		public event EventHandler<int> ItemClick;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var itemView = LayoutInflater.From(parent.Context).
						Inflate(Resource.Layout.cardDefaultNormal, parent, false);

			// Every holder this adapter creates is a DefaultNormalHolder, which is why
			// OnBindViewHolder can cast without a check.
			return new DefaultNormalHolder(itemView, OnClick);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var viewHolderResult = holder as DefaultNormalHolder;

			viewHolderResult.Title.Text = Items[position];
		}

		public override int ItemCount => Items != null ? Items.Count : 0;

		void OnClick(int position)
		{
			// Taps are dropped when nothing has subscribed.
			if (ItemClick != null)
			{
				ItemClick(this, position);
			}
		}
	}

	public class DefaultNormalHolder : RecyclerView.ViewHolder
	{
		public TextView Title { get; private set; }

		public DefaultNormalHolder(View itemView, Action<int> listener): base(itemView)
		{
			Title = itemView.FindViewById<TextView>(Resource.Id.title);

			// Position is read when the tap happens, not when the holder is built, so a recycled
			// holder reports the row it currently shows.
			itemView.Click += (sender, e) => listener(Position);
		}
	}
}
