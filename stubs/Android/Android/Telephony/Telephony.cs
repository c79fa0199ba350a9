// Stand-in of Android.Telephony: the SmsManager records each text (Android.StandIn.Devices.Sms),
// then answers its sent and delivered PendingIntents; the TelephonyManager gives the own number.
using System.Collections.Generic;

namespace Android.Telephony
{
    public enum SmsResultError { GenericFailure = 1, RadioOff = 2, NullPdu = 3, NoService = 4 }

    public class SmsManager : Java.Lang.Object
    {
        public static SmsManager Default { get; } = new SmsManager();

        public IList<string> DivideMessage(string text)
        {
            var parts = new List<string>();
            text ??= "";
            // Characters are counted as GSM 7-bit whatever the text holds, while Android splits
            // text that needs UCS-2 into parts of 70 or 67.
            int size = text.Length <= 160 ? 160 : 153;   // GSM 7-bit single part / concatenated part
            for (int i = 0; i < text.Length; i += size) parts.Add(text.Substring(i, System.Math.Min(size, text.Length - i)));
            if (parts.Count == 0) parts.Add("");
            return parts;
        }

        public void SendMultipartTextMessage(string destinationAddress, string scAddress, IList<string> parts,
            IList<Android.App.PendingIntent> sentIntents, IList<Android.App.PendingIntent> deliveryIntents)
        {
            if (string.IsNullOrEmpty(destinationAddress)) throw new System.ArgumentException("Invalid destinationAddress");
            Android.StandIn.Devices.SendSms(destinationAddress, string.Concat(parts), sentIntents, deliveryIntents);
        }
    }

    public class TelephonyManager : Java.Lang.Object
    {
        public string Line1Number => Android.StandIn.Devices.PhoneNumber;
    }
}
