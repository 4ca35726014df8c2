/*
 * Shows a list of strings in an Android ListView as one built-in single-line text row per item,
 * inflating a row only when no recycled view is passed in. Count treats a null list as empty, but
 * the indexer reads the public list directly.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Velbera.Droid
{
    class AlertListViewAdapter : BaseAdapter<string>
    {
        Activity _context;
        public List<string> ListDataItem;

        public AlertListViewAdapter(Activity context, List<string> lstDataItem)
        {
            _context = context;
            ListDataItem = lstDataItem;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
                convertView = _context.LayoutInflater.Inflate(Android.Resource.Layout.SimpleListItem1, null);
            // Fills either the recycled view or the new one; the position must be below Count, or
            // the indexer throws.
            convertView.FindViewById<TextView>(Android.Resource.Id.Text1).SetText(this[position], TextView.BufferType.Normal);
            return convertView;
        }

        public override int Count
        {
            get { return ListDataItem != null ? ListDataItem.Count : 0; }
        }

        public override string this[int position]
        {
            get { return ListDataItem[position]; }
        }
    }
}
