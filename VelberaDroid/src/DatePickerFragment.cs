/*
 * Shows a date-picker dialog and passes the chosen date to the callback given to NewInstance. The
 * starting date comes from a static field shared by every instance, so an oldTime from an earlier
 * call stays in effect when a later call omits it. If no oldTime has ever been given, the dialog
 * opens on today.
 */
using Android;
using Android.App;
using Android.OS;
using System;
using Android.Widget;
using Android.Text;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Velbera.Droid
{
    public class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        public static readonly string TAG = "X:" + typeof (DatePickerFragment).Name.ToUpper();
        
        public static DateTime? oldDate;
        
        /// <summary>
        /// Starts as an empty delegate so OnDateSet can call it even if no handler was set.
        /// </summary>
        Action<DateTime> _dateSelectedHandler = delegate { };
        
        public DatePickerFragment()
        {
        }

        public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected, string oldTime = null)
        {
            var frag = new DatePickerFragment{ _dateSelectedHandler = onDateSelected };
            if(oldTime != null)
                oldDate = DateTime.Parse(oldTime);
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var currentDate = oldDate ?? DateTime.Now;
            DatePickerDialog dialog;
            if(Build.VERSION.SdkInt > BuildVersionCodes.Kitkat)
                dialog = new DatePickerDialog(Activity, Resource.Style.DatePickerDialogTheme, this, currentDate.Year, currentDate.Month - 1, currentDate.Day);
            else
                dialog = new DatePickerDialog(Activity, this, currentDate.Year, currentDate.Month - 1, currentDate.Day);
            return dialog;
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            // The picker's month is zero-based, so a picked 9 becomes month 10 here;
            // OnCreateDialog subtracts 1 for the same reason.
            var selectedDate = new DateTime(year, monthOfYear + 1, dayOfMonth);
            Log.Debug(TAG, selectedDate.ToLongDateString());
            _dateSelectedHandler(selectedDate);
        }
    }
}
