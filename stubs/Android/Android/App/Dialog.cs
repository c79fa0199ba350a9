// Stand-in of Android.App dialogs: a shown dialog stays in Phone.Dialogs until dismissed; the device
// reads its title, message, views and buttons and presses them (Press) or cancels it (Back).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public class Dialog : Java.Lang.Object
    {
        Window window;
        readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons =
            new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public Window Window => window ??= new Window(Context);
        public bool IsShowing { get; private set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public bool Cancelable { get; private set; } = true;

        public event EventHandler DismissEvent;

        public void SetCancelable(bool flag) => Cancelable = flag;
        /// <summary>
        /// Ignores its argument, while in Android it decides whether a touch outside the dialog
        /// cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public void SetContentView(View view) => Window.SetContentView(view);
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => buttons[whichButton] = (text, handler);

        /// <summary>Shows the dialog on its activity's window (a destroyed activity has none: nothing shows).</summary>
        public virtual void Show()
        {
            if (IsShowing || Phone.OwnerOf(this)?.State == 5) return;
            IsShowing = true;
            lock (Phone.Dialogs) Phone.Dialogs.Add(this);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (Phone.Dialogs) Phone.Dialogs.Remove(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only dismisses here, while Android's Cancel also calls the cancel listener before
        /// dismissing.
        /// </summary>
        public void Cancel() => Dismiss();

        /// <summary>Presses a button by its kind ("positive", "negative", "neutral") or its text; the dialog closes.</summary>
        public virtual void Press(string which)
        {
            var w = which.Trim();
            var b = buttons.FirstOrDefault(kv => string.Equals(((DialogButtonType)kv.Key).ToString(), w, StringComparison.OrdinalIgnoreCase)
                || string.Equals(kv.Value.Text?.Trim(), w, StringComparison.OrdinalIgnoreCase));
            if (b.Value.Text == null) throw new ArgumentException("no button '" + which + "' in the dialog");
            b.Value.Handler?.Invoke(this, new DialogClickEventArgs(b.Key));
            Dismiss();
        }

        /// <summary>Prints the dialog for the screen: title, message, its views and its buttons.</summary>
        public virtual void Describe(StringBuilder sb)
        {
            sb.Append("[dialog").Append(Title == null ? "" : " \"" + Title + "\"").AppendLine("]");
            if (!string.IsNullOrEmpty(Message))
                foreach (var line in Message.Split('\n')) sb.Append("  ").AppendLine(line.TrimEnd('\r'));
            Window.ContentView?.Describe(sb, 1);
            if (buttons.Count > 0)
                sb.Append("  buttons:").AppendLine(string.Concat(buttons.Select(kv => " [" + ((DialogButtonType)kv.Key).ToString().ToLowerInvariant() + ": " + kv.Value.Text + "]")));
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context) { }

        public void SetView(View view) => SetContentView(view);

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetView(View view) { dialog.SetView(view); return this; }
            public Builder SetCancelable(bool cancelable) { dialog.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(-1, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(-2, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(-3, text, handler); return this; }
            /// <summary>
            /// Returns the same dialog on every call, unlike Android, where each Create builds a
            /// new AlertDialog.
            /// </summary>
            public AlertDialog Create() => dialog;
            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

    /// <summary>A date picker dialog: the device sets Picker's date and presses "positive".</summary>
    public class DatePickerDialog : AlertDialog
    {
        public interface IOnDateSetListener : Android.Runtime.IJavaObject
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            Picker = new DatePicker(context);
            Picker.UpdateDate(year, month, dayOfMonth);
            SetView(Picker);
            SetButton(-1, "OK", (s, e) => listener?.OnDateSet(Picker, Picker.Year, Picker.Month, Picker.DayOfMonth));
            SetButton(-2, "Zrušit", null);
        }

        public DatePicker Picker { get; }

        public override void Describe(StringBuilder sb)
        {
            Message = $"date: {Picker.Year}-{Picker.Month + 1:00}-{Picker.DayOfMonth:00}";
            base.Describe(sb);
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        /// <summary>
        /// There is only a private constructor, so no TimePickerDialog can be made here, unlike
        /// Android, whose constructors are public.
        /// </summary>
        TimePickerDialog(Context context) : base(context) { }
    }
}
