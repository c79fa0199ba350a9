/*
 * Binds the activity to the remote card-payment service. When Android reports the connection, the
 * binder is wrapped in the IIngCZRemote proxy, the activity's bound flag is set from it, and the
 * activity's login call then checks the link. On disconnect, the proxy is disposed and cleared,
 * and the flag is reset. Failures in either callback are shown as a toast and written to the error
 * log instead of being thrown.
 */
using Android.Content;
using Android.OS;
using System;
using Environment = System.Environment;

namespace Spedice
{ 
    class CsobServiceConnection : Java.Lang.Object, IServiceConnection
    {
        /// <summary>
        /// Activity that receives the bound flag and the login call. It is set once, in the
        /// constructor.
        /// </summary>
        readonly CSOBActivity csobActivity;

        public CsobServiceConnection(CSOBActivity activity)
        {
            csobActivity = activity;
        }

        /// <summary>
        /// Null until OnServiceConnected runs, and null again after OnServiceDisconnected.
        /// </summary>
        public Cz.Ingenico.Ingpcl.Services.IIngCZRemote SluzbaCSOB { get; private set; }


        // Napojení na CSOB Službu
        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            try
            {
                SluzbaCSOB = Cz.Ingenico.Ingpcl.Services.IIngCZRemoteStub.AsInterface(service);
                // AsInterface can yield null, in which case the flag stays false, but the login
                // call below still runs.
                csobActivity.SluzbaCSOB_isBound = (SluzbaCSOB != null);

                // spojeni se otestuje pouzitim funkce login
                csobActivity.CSOB_Login_mPos_service();
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA připojení služby OnServiceConnected!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA připojení služby OnServiceConnected!" + Environment.NewLine + ex.Message);
            }
        }


        public void OnServiceDisconnected(ComponentName name)
        {
            try
            {
                SluzbaCSOB?.Dispose();

                // Odpojení od CSOB služby
                SluzbaCSOB = null;
                csobActivity.SluzbaCSOB_isBound = false;
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA odpojení služby OnServiceDisconnected!" + Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA odpojení služby OnServiceDisconnected!" + Environment.NewLine + ex.Message);
            }
        }
    }
}
