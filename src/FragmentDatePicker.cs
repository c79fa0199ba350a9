/*
 * A date-picker dialog fragment that preselects the next working day and passes the chosen date to
 * the callback given to NewInstance.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using Android.Runtime;
using Android.Views;
using static Android.App.DatePickerDialog;
using static Android.App.TimePickerDialog;
using Java.Util;

namespace Spedice
{
    class FragmentDatePicker : Android.Support.V4.App.DialogFragment, Android.App.DatePickerDialog.IOnDateSetListener
    {
        /// <summary>
        /// The callback is stored in a field; without NewInstance, the default empty delegate makes
        /// a selection do nothing.
        /// </summary>
        public static FragmentDatePicker NewInstance(Action<DateTime> onDateSelected) => new FragmentDatePicker { _dateSelectedHandler = onDateSelected };

        public static readonly string TAG = "Datum:" + typeof(FragmentDatePicker).Name.ToUpper();

        Action<DateTime> _dateSelectedHandler = delegate { };

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Starts at tomorrow and skips weekends: on a Friday, Saturday and Sunday are passed
            // over and Monday is shown.
            DateTime currently = DateTime.Now.AddDays(1);
            while (currently.DayOfWeek == DayOfWeek.Saturday || currently.DayOfWeek == DayOfWeek.Sunday) currently = currently.AddDays(1);

            // Android months run from 0 to 11, so December (12) is passed as 11; OnDateSet adds
            // the 1 back.
            return new DatePickerDialog(Activity, this, currently.Year, currently.Month - 1, currently.Day);
        }

        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            DateTime selectedDate = new DateTime(year, monthOfYear + 1, dayOfMonth);
            _dateSelectedHandler(selectedDate);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            Dialog.SetCanceledOnTouchOutside(false);
            return this.View;
        }
    }

}
