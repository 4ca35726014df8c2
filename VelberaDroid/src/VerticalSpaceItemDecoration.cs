using Android.Views;
using Android.Support.V7.Widget;

namespace Velbera.Droid
{
	/// <summary>
	/// Adds a fixed space under each row of a RecyclerView.
	/// </summary>
	public class VerticalSpaceItemDecoration : RecyclerView.ItemDecoration
	{
		private readonly int height;

		public VerticalSpaceItemDecoration(int height)
		{
			this.height = height;
		}

		public override void GetItemOffsets(Android.Graphics.Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
		{
			outRect.Bottom = height;
		}
	}
}
