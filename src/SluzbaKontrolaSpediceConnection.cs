/*
 * Receives the bind and unbind callbacks for the delivery control service and copies the binder
 * and a bound flag onto the MainActivity given at construction, so the activity's two fields and
 * this object's Binder property change together. On connect the IBinder is cast with as, so a
 * binder of any other type leaves Binder null and the flag false instead of throwing. On
 * disconnect all three are cleared. Any exception in either callback is shown as a toast and
 * written to the error log with record type 1, the error type of TypChybyKONST.
 */
using Android.Content;
using Android.OS;
using System;

namespace Spedice
{
    /// <summary>
    /// Binds MainActivity to SluzbaKontrolaSpedice. The binder and the bound state are mirrored on
    /// the activity, which reaches the service only through them.
    /// </summary>
    class SluzbaKontrolaSpediceConnection : Java.Lang.Object, IServiceConnection
    {
        /// <summary>
        /// The callbacks write this activity's fields directly, so it must be the activity that
        /// reads sluzbaKontrolaSpedice_isBound before it uses the binder.
        /// </summary>
        readonly MainActivity mainActivity;

        public SluzbaKontrolaSpediceConnection(MainActivity activity)
        {
            mainActivity = activity;
        }

        public SluzbaKontrolaSpediceBinder Binder { get; private set; }

        // Napojení na službu Spedice
        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            try
            {
                Binder = service as SluzbaKontrolaSpediceBinder;
                mainActivity.sluzbaKontrolaSpediceBinder = Binder;
                mainActivity.sluzbaKontrolaSpedice_isBound = (Binder != null);
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA připojení služby Spedice OnServiceConnected!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA připojení služby Spedice OnServiceConnected!" + System.Environment.NewLine + ex.Message);
            }
        }

        // Odpojení od služby Spedice
        public void OnServiceDisconnected(ComponentName name)
        {
            try
            {
                Binder = null;
                mainActivity.sluzbaKontrolaSpediceBinder = null;
                mainActivity.sluzbaKontrolaSpedice_isBound = false;
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA odpojení služby Spedice OnServiceDisconnected!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA odpojení služby Spedice OnServiceDisconnected!" + System.Environment.NewLine + ex.Message);
            }
        }
    }
}
