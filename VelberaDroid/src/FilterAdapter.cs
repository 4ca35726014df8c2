/*
 * Feeds a RecyclerView with filter entries. Start-date and end-date entries use view type 1 and
 * one row layout, and all other entries use another layout. Every row uses the same holder, and a
 * click on a row sends its position through OnClick to the ItemClick event. Binding writes a fixed
 * label for the two date-range entries. For any other entry it writes the name and adds a value
 * line, which is shown only when a value is set.
 */
using System;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Android.Support.V7.App;

namespace Velbera.Droid
{
   public class FilterAdapter : RecyclerView.Adapter
    {
        public event EventHandler<int> ItemClick;
        public List<ItemFilter> Items;
        AppCompatActivity context;

        public FilterAdapter(AppCompatActivity context, List<ItemFilter> items)
        {
            this.context = context;
            this.Items = items;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{                
            // GetItemViewType returns 1 only for incDate and endDate, so those rows get
            // FilterNormal_ListItem and the rest get FilterHeader_ListItem.
            View itemView = LayoutInflater.From(parent.Context).Inflate(viewType == 1 ? Resource.Layout.FilterNormal_ListItem : Resource.Layout.FilterHeader_ListItem, parent, false);

            return new FilterNormalHolder(itemView, OnClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
                   var FilterNormalView = holder as FilterNormalHolder;
                   if (Items[position].TypeEdit == ItemFilterType.incDate) 
                   {
                        FilterNormalView.Title.Text = context.GetString(Resource.String.init_date);
                   }
                   else if (Items[position].TypeEdit == ItemFilterType.endDate)
                   {
                       FilterNormalView.Title.Text = context.GetString(Resource.String.end_date);
                   }
                   else 
                   {
                       FilterNormalView.Title.Text = Items[position].Name.UppercaseFirst();
                       if (!string.IsNullOrEmpty(Items[position].Value))
                       {
                           FilterNormalView.TitleSub.Visibility = ViewStates.Visible;
                           if (Items[position].TypeEdit == ItemFilterType.Date)
                           {
                               // DateTime.Parse throws on a value that is not a date; the output
                               // pattern is the day, the full month name, then the four-digit
                               // year.
                               FilterNormalView.TitleSub.Text = DateTime.Parse(Items[position].Value).ToString("dd MMMM yyyy");
                           }
                           else 
                           {
                               FilterNormalView.TitleSub.Text = Items[position].Value.UppercaseFirst();
                           }
                       }
                       else 
                       {
                           // Hiding the value line when it is empty also resets a recycled row
                           // that showed a value earlier.
                           FilterNormalView.TitleSub.Visibility = ViewStates.Gone;
                       }
                   }
        }

        public override int ItemCount
        {
            get
            {
                return Items != null ? Items.Count : 0;
            }
        }


       void OnClick(int position)
        {
            if (ItemClick != null)
                ItemClick(this, position);
        }

        public override int GetItemViewType(int position)
        {
            // Other entries fall back to the base view type, which is 0 unless the method is
            // overridden.
            if (Items[position].TypeEdit == ItemFilterType.incDate || Items[position].TypeEdit == ItemFilterType.endDate)
                return 1;
            else
                return base.GetItemViewType(position);
        }
    }
    public class FilterNormalHolder : RecyclerView.ViewHolder
    {
        public TextView Title { get; private set; }
        public TextView TitleSub { get; private set; }

        public FilterNormalHolder(View itemView, Action<int> listener)
			: base(itemView)
		{
            Title = itemView.FindViewById<TextView>(Resource.Id.TxtText);
            TitleSub = itemView.FindViewById<TextView>(Resource.Id.TxtValue);

            // Position is read at click time, so the listener gets the row's current position and
            // not the one it had when the holder was made.
            itemView.Click += (sender, e) => listener(Position);
		}
    }
}
