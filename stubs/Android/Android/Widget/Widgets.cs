// Stand-in of Android.Widget: the simple views the app uses (texts, fields, buttons, check boxes,
// images, progress bars, layouts, toolbar, date picker) keeping their state, and Toast.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = "";
        IInputFilter[] filters = new IInputFilter[0];

        public TextView(Context context) : base(context) { }

        /// <summary>Setting the text (by the app or the device typing) raises TextChanged, as on the phone.</summary>
        public string Text
        {
            get => text;
            set
            {
                var old = text;
                // Only InputFilterAllCaps among the filters has any effect here; Android runs
                // every filter, such as a length filter, on text that is set.
                text = filters.OfType<InputFilterAllCaps>().Any() ? (value ?? "").ToUpperInvariant() : value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
            }
        }

        public string Hint { get; set; }
        public Color? TextColor { get; private set; }
        public InputTypes InputType { get; set; }
        public IKeyListener KeyListener { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetTextColor(Color color) => TextColor = color;
        public void SetFilters(IInputFilter[] filters) => this.filters = filters ?? new IInputFilter[0];

        /// <summary>The keyboard's action key (the device's "Enter" in a field).</summary>
        public void OnEditorAction(ImeAction actionCode)
        {
            var e = new EditorActionEventArgs(false, actionCode);
            EditorAction?.Invoke(this, e);
            // Android's OnEditorAction never adds text; this stub appends a line break to a
            // multi-line field when no handler marks the action handled.
            if (!e.Handled && (InputType & InputTypes.TextFlagMultiLine) != 0) Text += "\n";
        }

        protected override string DescribeText() => (InputType & InputTypes.TextVariationPassword) != 0 ? new string('•', Text.Length)
            : Text.Length > 0 || this is EditText ? Text : null;

        protected override void States(List<string> states)
        {
            if (Text.Length == 0 && !string.IsNullOrEmpty(Hint)) states.Add("hint \"" + Hint.Trim() + "\"");
            if ((InputType & InputTypes.MaskClass) == InputTypes.ClassNumber) states.Add("number");
            base.States(states);
            if (TextColor.HasValue) states.Add("color " + TextColor);
        }

        internal override void Summary(List<string> parts) { if (Text.Length > 0) parts.Add("\"" + Text.Replace("\n", "\\n") + "\""); }

        protected internal override void SetAttribute(string name, string value)
        {
            switch (name)
            {
                case "text": Text = ResourceFiles.Resolve(value); break;
                case "hint": Hint = ResourceFiles.Resolve(value); break;
                case "textColor": if (ResourceFiles.ColorOf(value) is Color c) SetTextColor(c); break;
                case "inputType": InputType = value.Split('|').Aggregate(InputTypes.Null, (t, s) => t | Input(s)); break;
                case "digits": KeyListener = DigitsKeyListener.GetInstance(value); break;
                case "textAllCaps": if (value == "true") SetFilters(new IInputFilter[] { new InputFilterAllCaps() }); break;
                default: base.SetAttribute(name, value); break;
            }
        }

        static InputTypes Input(string s) => s switch
        {
            "number" or "numberSigned" or "numberPassword" => InputTypes.ClassNumber,
            "numberDecimal" => InputTypes.ClassNumber | InputTypes.NumberFlagDecimal,
            "phone" => InputTypes.ClassPhone,
            "textMultiLine" => InputTypes.ClassText | InputTypes.TextFlagMultiLine,
            "textPassword" => InputTypes.ClassText | InputTypes.TextVariationPassword,
            "textNoSuggestions" => InputTypes.ClassText | InputTypes.TextFlagNoSuggestions,
            _ => InputTypes.ClassText,
        };

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId) { Handled = handled; ActionId = actionId; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    /// <summary>A check box or switch: a tap toggles it before the Click handlers run.</summary>
    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }

        /// <summary>
        /// Setting Checked raises no event here; on Android a change is reported through the
        /// CheckedChange event.
        /// </summary>
        public bool Checked { get; set; }

        public void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            if (!Enabled || !IsShown) return false;
            Toggle();
            base.PerformClick();
            // This returns true even when no Click handler ran; Android returns whether a click
            // listener was called.
            return true;
        }

        protected override void States(List<string> states) { states.Add(Checked ? "checked" : "unchecked"); base.States(states); }

        protected internal override void SetAttribute(string name, string value)
        {
            if (name == "checked") Checked = value == "true"; else base.SetAttribute(name, value);
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    /// <summary>A text with a check mark; unlike a CheckBox it does not toggle itself when tapped.</summary>
    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context) { }

        public bool Checked { get; set; }

        protected override void States(List<string> states) { states.Add(Checked ? "checked" : "unchecked"); base.States(states); }

        protected internal override void SetAttribute(string name, string value)
        {
            if (name == "checked") Checked = value == "true"; else base.SetAttribute(name, value);
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        /// <summary>What the view shows: "@drawable/name", "bitmap WxH" or null.</summary>
        public string Image { get; private set; }
        public Bitmap Bitmap { get; private set; }

        public void SetImageResource(int resId) => Image = ResourceFiles.Ref(resId);
        public void SetImageIcon(Icon icon) => Image = icon == null ? null : ResourceFiles.Ref(icon.ResId);
        public void SetImageBitmap(Bitmap bm) { Bitmap = bm; Image = bm == null ? null : "bitmap " + bm.Width + "x" + bm.Height; }
        /// <summary>
        /// The scale type is ignored and not stored.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }

        protected override void States(List<string> states) { if (Image != null) states.Add(Image); base.States(states); }

        internal override void Summary(List<string> parts) { if ((IdName ?? Image) is string s) parts.Add(s); }

        protected internal override void SetAttribute(string name, string value)
        {
            if (name == "src" || name == "srcCompat") Image = value.Replace("+", ""); else base.SetAttribute(name, value);
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType FitCenter = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public bool Indeterminate { get; set; } = true;
        public int Max { get; set; } = 100;
        public int Progress { get; set; }

        protected override void States(List<string> states) { states.Add(Indeterminate ? "busy" : Progress + "/" + Max); base.States(states); }

        protected internal override void SetAttribute(string name, string value)
        {
            switch (name)
            {
                case "indeterminate": Indeterminate = value == "true"; break;
                case "max": Max = int.TryParse(value, out var m) ? m : Max; break;
                case "progress": Progress = int.TryParse(value, out var p) ? p : 0; break;
                case "style": if (value.Contains("Horizontal")) Indeterminate = false; break;
                default: base.SetAttribute(name, value); break;
            }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    /// <summary>The framework toolbar; with Activity.SetActionBar its Menu is the options menu.</summary>
    public class Toolbar : ViewGroup
    {
        IMenu menu;

        public Toolbar(Context context) : base(context) { }

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public IMenu Menu { get => menu ??= new MenuBuilder(Context); set => menu = value; }
        public string Logo { get; private set; }

        public void SetLogo(int resId) => Logo = ResourceFiles.Ref(resId);
        /// <summary>
        /// Both title color setters are ignored and store nothing.
        /// </summary>
        public void SetTitleTextColor(Color color) { }
        public void SetSubtitleTextColor(Color color) { }

        protected override string DescribeText() => Title == null && Subtitle == null ? null : Title + (string.IsNullOrEmpty(Subtitle) ? "" : " / " + Subtitle);

        protected override void States(List<string> states)
        {
            if (Logo != null) states.Add("logo " + Logo);
            if (menu is MenuBuilder m && m.Shown().Any(i => i.ShowAsAction))
                states.Add("actions: " + string.Join(" | ", m.Shown().Where(i => i.ShowAsAction).Select(i => "\"" + i.Title + "\"")));
            base.States(states);
        }

        protected internal override void SetAttribute(string name, string value)
        {
            if (name == "title") Title = ResourceFiles.Resolve(value);
            else if (name == "subtitle") Subtitle = ResourceFiles.Resolve(value);
            else base.SetAttribute(name, value);
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { var d = DateTime.Today; UpdateDate(d.Year, d.Month - 1, d.Day); }

        public int Year { get; private set; }
        /// <summary>0-based month as on Android.</summary>
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }

        public void UpdateDate(int year, int month, int dayOfMonth) { Year = year; Month = month; DayOfMonth = dayOfMonth; }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A toast: shown means kept in Phone.Toasts, which the screen print shows.</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text) { this.text = text; }

        /// <summary>
        /// The context and duration are ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// The text stays in Phone.Toasts with no time limit, whereas an Android toast disappears
        /// after its Short or Long duration.
        /// </summary>
        public void Show() { lock (Phone.Toasts) Phone.Toasts.Add(text); }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Unspecified = 0, Done = 6 }
}
