using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Spedice
{
    // https://techdocs.zebra.com/datawedge/7-4/guide/api/softtriggerswitch/

    class ZebraDatawedge
    {
        private readonly MainActivity activity;

        /// <summary>
        /// When the DataWedge package is missing, no broadcast is sent and the scanner is left as
        /// it is.
        /// </summary>
        public ZebraDatawedge(MainActivity main_activity, bool datawedgeEnabled) // If this extra is not supplied, the default is true
        {
            activity = main_activity;
            // je dulezite pred ziskam souboru kody, zda existuji programy zebry:
            if (BalicekExistujeVZarizeni("com.symbol.datawedge")) // aby se program nesnazil volat program, ktery nema
            {
                ZebraDatawedgeEnabled(datawedgeEnabled);
            }
        }

        /// <summary>
        /// Enable or disable Datawedge. Send a Boolean extra with key 'com.symbol.datawedge.api.ENABLE_DATAWEDGE'. If this extra is not supplied, the default is true
        /// </summary>
        /// <param name="datawedgeEnabled"></param>
        private void ZebraDatawedgeEnabled(bool datawedgeEnabled)
        {
            try
            {
                Intent i = new Intent();
                i.SetAction("com.symbol.datawedge.api.ACTION");
                i.PutExtra("com.symbol.datawedge.api.ENABLE_DATAWEDGE", datawedgeEnabled);
                // Sent by broadcast with no reply, so a success here only means the intent left
                // the app.
                Application.Context.SendBroadcast(i);
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA zastavení DataWedge Zebra!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA zastavení DataWedge Zebra!" + System.Environment.NewLine + ex.Message);
            }
        }

        #region Zjisteni pritomnosti daneho balicku na zarizeni:

        /// <summary>
        /// Returns false both when nothing matches and when the package query throws. The match is
        /// a case-insensitive substring, so any package whose name contains the text counts.
        /// </summary>
        private static bool BalicekExistujeVZarizeni(string balicek_jmeno)
        {
            bool vysledek = false;

            try
            {
                vysledek = Application.Context.PackageManager.GetInstalledPackages(PackageInfoFlags.Activities).Where(item => item.PackageName.ToLower().Contains(balicek_jmeno.ToLower())).Count() > 0;
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba logování aplikací výrobce zařízení!" + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba logování aplikací výrobce zařízení!" + System.Environment.NewLine + ex.Message);
            }
            return vysledek;
        }

        #endregion Zjisteni pritomnosti daneho balicku na zarizeni:
    }

}
