using Android.App;
using Android.Content;
using System;

namespace Spedice
{
    /// <summary>
    /// Receives the alarm that SluzbaKontrolaSpedice.OnDestroy sets about 12 s ahead and starts the
    /// service again, unless the program was ended by the user in the meantime.
    /// </summary>
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class AlarmReceiverSluzba : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                if (Funkce.Shared_preferences_bool_nacist("ProgramSpediceRidicUkoncen", false, context))
                {
                    return;
                }

                Funkce.ErrorLogZapisZaznam(3, "!!! ALARM MANAGER !!! Opětovné spuštění služby");
                Intent sluzba = new Intent(context, typeof(SluzbaKontrolaSpedice));
                if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    context.StartForegroundService(sluzba);
                }
                else
                {
                    context.StartService(sluzba);
                }
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba opětovného spuštění služby AlarmReceiverSluzba!" + System.Environment.NewLine + ex.Message);
            }
        }
    }
}
