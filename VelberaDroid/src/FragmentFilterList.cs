/*
 * Builds a list of search filters from the fields in Global.DataBaseSettings, shows it in a
 * RecyclerView, lets the user edit each row and then hands the list to the search screen. The
 * constructor fills ItemFilters through SetFilterDefault, and OnCreateView gives that same list to
 * a FilterAdapter. Tapping a row opens a date picker, a text prompt or a searchable option list,
 * chosen by the row's TypeEdit, and each one writes its result into the row's Value and refreshes
 * the adapter. Clear rebuilds the list and reassigns it to the adapter. Search hides the keyboard
 * and passes the search query and ItemFilters to MainActivity.ShowFragment.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Support.V7.Widget;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Velbera.Droid
{
	/// <summary>
	/// Expects an AppCompatActivity, and the Search button and OnResume's toolbar code rely on it
	/// being a MainActivity.
	/// </summary>
	public class FragmentFilterList: Fragment
	{
		AppCompatActivity context;
		/// <summary>
		/// The same list object is shared by the adapter and every dialog callback.
		/// SetFilterDefault replaces it with a new list rather than clearing it, and leaves it
		/// untouched when the settings are missing.
		/// </summary>
		public List<ItemFilter> ItemFilters;

		RecyclerView mRecyclerView;
		FilterAdapter mAdapter;
		RecyclerView.LayoutManager mLayoutManager;

		/// <summary>
		/// Filters are built here, before any view exists, so OnCreateView can hand a ready list to
		/// the adapter.
		/// </summary>
		public FragmentFilterList (AppCompatActivity context)
		{
			this.context = context;
			SetFilterDefault ();
		}
		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate (Resource.Layout.FragmentFilterList, container, false);

			var buttonClear = view.FindViewById<Button> (Resource.Id.buttonClear);
			// SetFilterDefault creates a new list, so the adapter must be given the new reference
			// before refreshing. Otherwise it would keep showing the old, edited rows.
			buttonClear.Click += (object sender, EventArgs e) => {
				SetFilterDefault ();
				mAdapter.Items = ItemFilters;
				mAdapter.NotifyDataSetChanged ();
			};
			var buttonSearch = view.FindViewById<Button> (Resource.Id.buttonSearch);
			buttonSearch.Click += (object sender, EventArgs e) => {
				// If nothing has focus, CurrentFocus is null and reading WindowToken throws. The
				// catch logs this and the search still opens.
				try{
					var inputMethodManager = (Android.Views.InputMethods.InputMethodManager)context.GetSystemService(Activity.InputMethodService);
					inputMethodManager.HideSoftInputFromWindow(context.CurrentFocus.WindowToken, Android.Views.InputMethods.HideSoftInputFlags.NotAlways);
				}catch(Exception ex){
					Console.WriteLine(ex);
				}
				(context as MainActivity).ShowFragment (typeof(FragmentSearch), null, (context as MainActivity).mSearchView.Query, ItemFilters);
			};
			mRecyclerView = view.FindViewById<RecyclerView> (Resource.Id.mRecyclerView1);
			mLayoutManager = new LinearLayoutManager (context);
			mRecyclerView.SetLayoutManager (mLayoutManager);

			// The adapter holds the same list, so edits made in the dialogs show after
			// NotifyDataSetChanged without copying anything back.
			mAdapter = new FilterAdapter (context, ItemFilters);
			// position indexes ItemFilters directly. A null entry is ignored, and a section row
			// matches no case, so it falls through.
			mAdapter.ItemClick += (object sender, int position) => {
				if (ItemFilters [position] == null)
					return;

				switch (ItemFilters [position].TypeEdit) {
				case ItemFilterType.Date:
					// The current Value is passed as the picker's starting value. The chosen date
					// is stored as DateTime.ToString(), whose format follows the current culture.
					var fragmentDatePicker = DatePickerFragment.NewInstance(delegate (DateTime time) {
						ItemFilters[position].Value = time.ToString();
						mAdapter.NotifyDataSetChanged ();
					}, ItemFilters[position].Value);        
					fragmentDatePicker.Show(FragmentManager, DatePickerFragment.TAG);
					break;
				case ItemFilterType.EditText:
					// The text box is prefilled with the current Value. Accept overwrites Value
					// with whatever is typed, even empty text. Cancel leaves Value as it was and
					// only refreshes the list.
					var dialog = new AlertDialog.Builder(context, Resource.Style.DialogTheme);
					var edittext = new EditText(context) {
						Text = ItemFilters[position].Value
					};
					dialog.SetTitle(context.GetString (Resource.String.Complete));
					dialog.SetMessage(ItemFilters[position].Name);
					dialog.SetView(edittext);
					dialog.SetPositiveButton(Resource.String.Accept, (sender2, e2) => {
						ItemFilters[position].Value = edittext.Text;
						mAdapter.NotifyDataSetChanged ();
					});
					dialog.SetNegativeButton(Resource.String.Cancel, (sender2, e2) => { mAdapter.NotifyDataSetChanged (); });
					var alertDialog = dialog.Create();
					alertDialog.Show();
					break;
				// Both kinds get the same single-choice list with a search box here.
				case ItemFilterType.Combox:
				case ItemFilterType.ComboxWithVal:
					var builder = new AlertDialog.Builder(context, Resource.Style.DialogTheme);
					var listView = new ListView(context);
					var mAdapterComboxWithVal = new AlertListViewAdapter(context, ItemFilters[position].ListValue);
					listView.Adapter = mAdapterComboxWithVal;
					builder.SetTitle(ItemFilters[position].Name);

					var edittextSearch = new EditText(context) {
						ImeOptions = Android.Views.InputMethods.ImeAction.Search,
						Hint = context.GetString(Resource.String.Search)
					};
					edittextSearch.TextChanged += (sender2, e2) => {
						// Each keystroke filters from the full ListValue, so deleting characters
						// brings items back. Both sides are lowercased for a case-insensitive
						// prefix match: typing "ab" keeps "Abc" but drops "Cab". Empty text keeps
						// every item, because any string starts with "".
						mAdapterComboxWithVal.ListDataItem = ItemFilters[position].ListValue.Where(x => x.ToLower().StartsWith(edittextSearch.Text.ToLower(), StringComparison.Ordinal)).ToList();
						mAdapterComboxWithVal.NotifyDataSetChanged();
					};

					var container = new LinearLayout(context) { Orientation = Orientation.Vertical };
					container.AddView(edittextSearch);
					container.AddView(listView);
					builder.SetView(container);

					builder.SetNegativeButton(Resource.String.Cancel, (sender2, e2) => { mAdapter.NotifyDataSetChanged (); });
					// The dialog is created before the item click handler is attached, so the
					// handler can close it after a choice.
					var dialogComboxWithVal = builder.Create();
					listView.ItemClick += (sender2, e2) => {
						// e2.Position indexes the adapter's current, possibly filtered
						// ListDataItem rather than ListValue. This makes the stored text match the
						// row the user tapped.
						ItemFilters[position].Value = mAdapterComboxWithVal.ListDataItem[e2.Position];
						mAdapter.NotifyDataSetChanged ();
						dialogComboxWithVal.Dismiss();
					};
					dialogComboxWithVal.Show();
					break;
				}
			};
			// Adds a 5-unit vertical gap between rows.
			mRecyclerView.AddItemDecoration (new VerticalSpaceItemDecoration (5));
			mRecyclerView.SetAdapter (mAdapter);
			return view;
		}
		public override void OnResume ()
		{
			// This exact-type check fails for a subclass of MainActivity, so the title and toolbar
			// are then left alone. The refresh below still runs, so values changed while the
			// fragment was away are shown.
			if (context.GetType () == typeof(MainActivity)) {
				context.SupportActionBar.Title = GetString (Resource.String.Filters);
				(context as MainActivity).ToolbarLoad (typeof(FragmentFilterList));
			}
			mAdapter.NotifyDataSetChanged();
			base.OnResume ();
		}
		/// <summary>
		/// Returns without assigning ItemFilters if any link in the settings chain is null.
		/// Otherwise it builds a new list in a fixed order: Section1, eight first-group fields,
		/// Section2, then seven second-group fields. A field is added only when a settings Field
		/// with its Id exists, so the list can be shorter than that.
		/// </summary>
		void SetFilterDefault(){
			if (Global.DataBaseSettings == null || Global.DataBaseSettings.Fields == null || Global.DataBaseSettings.Fields.Field == null)
				return;
			
			ItemFilters = new List<ItemFilter> ();
			// Section1 and Section2 are heading rows with no Type or Name. The click switch has no case
			// for them, so tapping one does nothing.
			ItemFilters.Add (new ItemFilter{ TypeEdit = ItemFilterType.Section1});
			// Each property repeats the FirstOrDefault lookup on the same Id. The option texts,
			// passed through UppercaseFirst, become the choices the combox dialog shows and
			// filters.
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "actionmaterial") != null) {
				ItemFilters.Add (new ItemFilter{
					Type    = "actionmaterial",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "actionmaterial").Name,
					ListValue = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "actionmaterial").Options.Option.Select (x => x.Text.UppercaseFirst()).ToList(),
					TypeEdit = ItemFilterType.Combox});
			}
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "badobject") != null) {
				ItemFilters.Add (new ItemFilter{ 
					Type    = "badobject", 
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "badobject").Name, 
					ListValue    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "badobject").Options.Option.Select (x => x.Text.UppercaseFirst()).ToList(),
					TypeEdit = ItemFilterType.Combox});
			}
			// Uses ComboxWithVal. OnCreateView's click handler treats it the same as Combox.
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "new") != null) {
				ItemFilters.Add (new ItemFilter{
					Type    = "new",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "new").Name,
					ListValue    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "new").Options.Option.Select (x => x.Text.UppercaseFirst()).ToList(),
					TypeEdit = ItemFilterType.ComboxWithVal});
			}
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "preparform") != null) {
				ItemFilters.Add (new ItemFilter{ 
					Type      = "preparform",
					Name      = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "preparform").Name,
					ListValue = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "preparform").Options.Option.Select(x=> x.Text.UppercaseFirst()).ToList(), 
					TypeEdit  = ItemFilterType.Combox});
			}
			// No ListValue is set, because this row is edited with the date picker.
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "regdate") != null) {
				ItemFilters.Add (new ItemFilter{
					Type    = "regdate",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "regdate").Name,
					TypeEdit = ItemFilterType.Date});
			}
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "registrant") != null) {
				ItemFilters.Add (new ItemFilter{
					Type    = "registrant",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "registrant").Name,
					ListValue    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "registrant").Options.Option.Select (x => x.Text.UppercaseFirst()).ToList(),
					TypeEdit = ItemFilterType.Combox});
			}
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "type") != null) {
				ItemFilters.Add (new ItemFilter{
					Type    = "type",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "type").Name,
					ListValue    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "type").Options.Option.Select (x => x.Text.UppercaseFirst()).ToList(),
					TypeEdit = ItemFilterType.Combox});
			}
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "type2") != null) {
				ItemFilters.Add (new ItemFilter{
					Type    = "type2",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "type2").Name,
					ListValue    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "type2").Options.Option.Select (x => x.Text.UppercaseFirst()).ToList(),
					TypeEdit = ItemFilterType.Combox});
			}
			// Added even when no second-group field exists, so the heading can appear with nothing
			// under it.
			ItemFilters.Add (new ItemFilter{ TypeEdit = ItemFilterType.Section2});
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "concentration") != null) {
				// Free-text rows carry only a Type and Name. Their Value comes from the text
				// prompt.
				ItemFilters.Add (new ItemFilter{
					Type    = "concentration",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "concentration").Name,
					TypeEdit = ItemFilterType.EditText});
			}
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "culture") != null) {
				ItemFilters.Add (new ItemFilter{ 
					Type    = "culture", 
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "culture").Name, 
					ListValue    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "culture").Options.Option.Select (x => x.Text.UppercaseFirst()).ToList(), 
					TypeEdit = ItemFilterType.Combox});
			}
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "dangerclass") != null) {
				ItemFilters.Add (new ItemFilter{
					Type    = "dangerclass",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "dangerclass").Name,
					ListValue    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "dangerclass").Options.Option.Select (x => x.Text.UppercaseFirst()).ToList(),
					TypeEdit = ItemFilterType.Combox});
			}
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "pav") != null) {
				ItemFilters.Add (new ItemFilter{
					Type    = "pav",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "pav").Name,
					TypeEdit = ItemFilterType.EditText});
			}
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "regnum") != null) {
				ItemFilters.Add (new ItemFilter{
					Type    = "regnum",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "regnum").Name,
					TypeEdit = ItemFilterType.EditText});
			}
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "resolution") != null) {
				ItemFilters.Add (new ItemFilter{
					Type    = "resolution",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "resolution").Name,
					ListValue    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "resolution").Options.Option.Select (x => x.Text.UppercaseFirst()).ToList(),
					TypeEdit = ItemFilterType.ComboxWithVal});
			}
			// The last possible row. No row here sets Value, so each filter starts with whatever
			// default ItemFilter gives it.
			if (Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "vendor") != null) {
				ItemFilters.Add (new ItemFilter{
					Type    = "vendor",
					Name    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "vendor").Name,
					ListValue    = Global.DataBaseSettings.Fields.Field.FirstOrDefault (x => x.Id == "vendor").Options.Option.Select (x => x.Text.UppercaseFirst()).ToList(),
					TypeEdit = ItemFilterType.ComboxWithVal});
			}
		}
	}
}
