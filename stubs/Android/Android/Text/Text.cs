// Stand-in of Android.Text: input types, text-change events, input filters and key listeners.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, MaskClass = 15,
        TextVariationPassword = 0x80, NumberFlagDecimal = 0x2000, TextFlagMultiLine = 0x20000, TextFlagNoSuggestions = 0x80000,
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public interface IInputFilter { }

    /// <summary>Upper-cases whatever is put into the field (TextView applies it).</summary>
    public class InputFilterAllCaps : Java.Lang.Object, IInputFilter { }
}

namespace Android.Text.Method
{
    public interface IKeyListener { }

    /// <summary>Limits typing to the accepted characters (the soft keyboard's business; kept for the record).</summary>
    public class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        DigitsKeyListener(string accepted) { Accepted = accepted; }
        public string Accepted { get; }
        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener(accepted);
    }
}

namespace Android.Text.Style
{
    public class UnderlineSpan : Java.Lang.Object { }
}

namespace Android.Text.Util
{
    public static class Linkify { }
}
