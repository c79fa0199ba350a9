/*
 * Handles the elapsed events of the main activity's timers and updates the toolbar status logo
 * that one of them triggers. The handlers run on thread-pool threads, so every UI change goes
 * through RunOnUiThread, and longer work is handed to Task.Run or new threads. The health-check
 * handler first records a last-activity timestamp. It then checks, in order, internet access, how
 * fresh the GPS fix is and whether pending actions are being sent. All its dialogs share the
 * hlaseni_otevreno flag, so at most one is open at a time, and only pressing a dialog button
 * clears it. The main handler asks for a new location when the last fix is older than 30 seconds
 * and then calls StatusTeckaNastavit, which counts pending GPS actions and unsent photos in the
 * databases. Each handler catches its own exceptions and reports them as a toast plus an error-log
 * entry.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Support.V4.View;
using Android.Support.V4.App;
using Android.Support.V7.Widget.Helper;
using AndroidApp = Android.App.Application;
using Android.Locations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Java.IO;
using System.Timers;
using System.Runtime;
using Android.Util;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
using Android.Net.Wifi;
using Android.Net;

namespace Spedice
{
    public partial class MainActivity : FragmentActivity
    {
        /// <summary>
        /// Runs the periodic health check: it warns the user about lost internet, stale GPS or
        /// stalled sending, and it starts background uploads and counter refreshes.
        /// </summary>
        private void TimerKontrolaFungovani_Elapsed(object sender, ElapsedEventArgs e)
        {
          try
          {
            // Level 3 entries are written only when timer tracing is switched on; the main handler
            // uses the same pattern.
            if (GlobalVars.LogovatTimery) { Funkce.ErrorLogZapisZaznam(3, "Provádění timeru Kontrola fungování systému..."); }

            // Stores the current time in the round-trip "O" (ISO 8601) format, so whatever reads
            // this preference can parse it back exactly.
            Funkce.Shared_preferences_string_ulozit("Timestamp_PosledniAktivityProgramu", DateTime.Now.ToString("O"), this);
            Funkce.WWW_adresa_VELRALOR_https_http_otestujNastav(); // zkontroluju jestli je na webu https, a pokud ano, otestuji jestli jej zařízení podporuje, pokud ne, nastaví systém do proměnné záložní server, také přes https
           
            // Each power-state property is read only from the API level that introduced it:
            // IsInteractive from 20, IsDeviceIdleMode from 23 and IsPowerSaveMode from 21. These
            // checks only write level 0 log entries.
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.KitkatWatch)
            {
              if (power_manager.IsInteractive)
              {
                Funkce.ErrorLogZapisZaznam(0, "Zařízení je v Interactive Mode");
              }
            }
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
            {
              if (power_manager.IsDeviceIdleMode)
              {
                Funkce.ErrorLogZapisZaznam(0, "Zařízení je v IdleMode při odesílání GPS dat");
              }
            }
            if (Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Lollipop)
            {
              if (power_manager.IsPowerSaveMode)
              {
                Funkce.ErrorLogZapisZaznam(0, "Zařízení je v PowereSaveMode při odesílání GPS dat");
              }
            }


            // Any check that opens a dialog sets this, and the end of the method then brings the
            // activity forward and wakes the screen so the dialog is seen.
            bool zobrazit_notifikacni_okno = false;

            #region Metoda kontroly interntoného připojení informuje o problémach na webu

            // Choosing "already connected" in the dialog clears testovat_internetove_pripojeni,
            // which turns this check off.
            if (testovat_internetove_pripojeni && !hlaseni_otevreno)
            {
              // The network request is made only when the last recorded connection is at least 10
              // minutes old and neither LTE nor Wi-Fi reports a connection. For example, if the
              // last connection was 9.5 minutes ago, the check is skipped even when the device is
              // offline.
              if ((DateTime.Now - DatumCas_posledniho_pripojeni_internetu).TotalMinutes >= 10 && !IsLTEconnected() && !IsWifiConnected())
              {
                // A real request decides the outcome; if it succeeds, no dialog is shown.
                if (InternetovePripojeniTest(false, "https://www.google.cz") == false)
                {
                  zobrazit_notifikacni_okno = true;
                  // The flag is raised here, before the dialog is posted, so the GPS and sending
                  // checks later in this same tick already see it and stay silent.
                  hlaseni_otevreno = true;

                  // The dialog is built on the UI thread. Because SetCancelable(false) blocks
                  // back-press dismissal, a button press is the only way the flag is cleared.
                  this.RunOnUiThread(() =>
                  {
                    new Android.App.AlertDialog.Builder(this).SetTitle("PROBLÉM INTERNETU!").SetMessage("nejste připojeni k internetu více jak 10 minut, prosím zkontrolujte nastavení systému, případně restartujte telefon...")
                    .SetPositiveButton("OK", (senderAlert, args) =>
                    {
                      hlaseni_otevreno = false;
                    }
                    )
                    .SetNegativeButton("Jsem připojen, již nezobrazovat!", (senderAlert, args) =>
                    {
                      testovat_internetove_pripojeni = false;
                      hlaseni_otevreno = false;
                    }
                    ).SetCancelable(false).Show();
                  });
                }
              }
            }

            #endregion

            #region  Metoda kontroly fungování updatu GPS souřadnic + vlákno pro obnovu uložení positions

            if (!hlaseni_otevreno)
            {
              // A fix older than 10 minutes counts as a GPS problem.
              if ((DateTime.Now - GlobalVars.GpsDatumCasPosledniAktualizace).TotalMinutes > 10)
              {
                // The age is rounded to whole minutes, so 12.6 minutes is shown as "13".
                Funkce.ErrorLogZapisZaznam(0, "Za posledních " + Math.Round((DateTime.Now - GlobalVars.GpsDatumCasPosledniAktualizace).TotalMinutes, 0).ToString() + " minut nedošlo k aktualizaci GPS polohy.");
                zobrazit_notifikacni_okno = true;
                hlaseni_otevreno = true;

                this.RunOnUiThread(() =>
                {
                  new Android.App.AlertDialog.Builder(this).SetTitle("PROBLÉM AKTUALIZACE POLOHY!").SetMessage("Za posledních " + Math.Round((DateTime.Now - GlobalVars.GpsDatumCasPosledniAktualizace).TotalMinutes, 0).ToString() + " minut nedošlo k aktualizaci GPS polohy. Prosím zkontrolujte nastavení systému, případně restartujte telefon...")
                  .SetPositiveButton("OK", (senderAlert, args) =>
                  {
                    hlaseni_otevreno = false;
                  }
                  ).SetCancelable(false).Show();
                });

                // obnovím pozice na pozadí
                Task.Run(async () =>
                {
                  // The location refresh runs only while the service is bound. The task is not
                  // awaited, so its exceptions never reach this method's catch.
                  if (sluzbaKontrolaSpedice_isBound)
                  {
                    await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                  }

                });

              }
            }

            #endregion

            #region Metoda kontroly aktuálního odesílání neprovedených akcí GPS, pokud se nedaří spojení

            if (!hlaseni_otevreno)
            {
              // Sending is treated as stalled when nothing has been sent for more than 20 minutes.
              if ((DateTime.Now - GlobalVars.DatumCasPoslednihoOdeslaniNeprovedenychAkci).TotalMinutes > 20)
              {
                // Clears the in-progress sending flag when the last send is older than 20 minutes.
                GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS = false;
                Funkce.ErrorLogZapisZaznam(0, "Za posledních " + Math.Round((DateTime.Now - GlobalVars.DatumCasPoslednihoOdeslaniNeprovedenychAkci).TotalMinutes, 0).ToString() + " minut nedošlo k odeslání dat na server.");
                zobrazit_notifikacni_okno = true;
                hlaseni_otevreno = true;

                this.RunOnUiThread(() =>
                {
                  new Android.App.AlertDialog.Builder(this).SetTitle("PROBLÉM ODESÍLÁNÍ DAT!").SetMessage("Za posledních " + Math.Round((DateTime.Now - GlobalVars.DatumCasPoslednihoOdeslaniNeprovedenychAkci).TotalMinutes, 0).ToString() + " minut nedošlo k odeslání dat na server, prosím zkontrolujte chyby v LOGu systému. Případně zkontrolujte nastavení intnetového spojení.")
                  .SetPositiveButton("OK", (senderAlert, args) =>
                  {
                    hlaseni_otevreno = false;
                  }
                  ).SetCancelable(false).Show();
                });

              }
            }

            #endregion

            #region pokud můžeme provedu Aktualizaci počtu zásilek soupisky

            // The update runs only when the year, centre and current list identifiers are all set;
            // any empty string or zero skips it.
            if (GlobalVars.RokAktualni > 0 && GlobalVars.Stredisko_velralor != "" && GlobalVars.Aktualni_soupiska_PD != "" && GlobalVars.Aktualni_soupiska_mesic > 0 && GlobalVars.Aktualni_soupiska_cislo > 0)
            {
              // The lambda reads the GlobalVars values when the new thread runs, not at this line.
              var threadTurnStatusOnline = new System.Threading.Thread(() => AktualizacePocetZasilekSoupiskyOnlineStredisko(GlobalVars.RokAktualni, GlobalVars.Stredisko_velralor, GlobalVars.Aktualni_soupiska_PD, GlobalVars.Aktualni_soupiska_mesic, GlobalVars.Aktualni_soupiska_cislo));
              threadTurnStatusOnline.Start();
            }

            #endregion

            #region Metoda kontroly neodeslaných chyb z ErrorLogu

            // The error-log upload starts on a new thread on every tick, whatever the outcome of
            // the checks above.
            var threadErrorLogSend = new System.Threading.Thread(() => Funkce.Proved_webovou_akci_ErrorLog());
            threadErrorLogSend.Start();

            #endregion

            // Refreshes the pending-action count in the toolbar menu in the background.
            Task.Run(() => GPS_pocetNeprovedenychAkci_ZapisDoToolbarMenu());

            if (zobrazit_notifikacni_okno)
            {
              // tímhle se obnovuje okno
              Intent intentMain = new Intent(this, typeof(MainActivity)).SetFlags(ActivityFlags.ReorderToFront);
              // ReorderToFront brings an existing instance of the activity to the front instead of
              // stacking a new one, so the dialog becomes visible.
              this.StartActivity(intentMain);

              // The wake locks and the UserActivity call at the current uptime wake the screen for
              // the dialog.
              wakeLock_dim.Acquire();
              wakeLock_partial.Acquire();
              power_manager.UserActivity(SystemClock.UptimeMillis(), true);
            }
          }
          catch (Exception ex)
          {
            // Any failure in this tick is shown briefly and logged at level 1; the timer keeps
            // firing.
            Funkce.ShowToast("Chyba TimerKontrolaFungovani_Elapsed!" + System.Environment.NewLine + ex.Message, IsToastLength_Short: true);
            Funkce.ErrorLogZapisZaznam(1, "Chyba TimerKontrolaFungovani_Elapsed!" + System.Environment.NewLine + ex.Message);
          }

        }

        // Timer aktualizace GPS a update ikony status tlačítka
        private void TimerMainActivity_Elapsed(object sender, ElapsedEventArgs e)
        {
          try
          {
            // Setting Interval on a running System.Timers.Timer restarts its countdown, so the
            // next tick comes about 10.379 seconds after this line.
            GlobalVars.TimerMainActivity.Interval = 10379; // 10,379 sekund

            if (GlobalVars.LogovatTimery) { Funkce.ErrorLogZapisZaznam(3, "Provádění Timeru odesílání GPS dat..."); }

            // pokud není potvrzena poslední GPS, v rámci kontroly vyvolám aktuální souřadnici pro zařízení
            if ((DateTime.Now - GlobalVars.GpsDatumCasPosledniAktualizace).TotalSeconds > 30)
            {
              // When the last fix is more than 30 seconds old (for example 45 seconds), the
              // calculation flag is cleared and a fresh location is requested.
              GlobalVars.Gps_probiha_vypocet = false;

              // spustím aktualizaci posledních pozic v novém vlákně
              Task.Run(async () =>
              {
                // As in the health check, the service is called only while it is bound.
                if (sluzbaKontrolaSpedice_isBound)
                {
                  await sluzbaKontrolaSpediceBinder.Service.GPSgetLastLocationFromDevice();
                }
                
              });
            }

            // The status logo is refreshed on every tick, in its own task, whether or not a
            // location was requested.
            Task.Run(() => StatusTeckaNastavit());

          }
          catch (Exception ex)
          {
            Funkce.ShowToast("Chyba TimerMainActivity_Elapsed!" + System.Environment.NewLine + ex.Message, IsToastLength_Short: true);
            Funkce.ErrorLogZapisZaznam(1, "Chyba TimerMainActivity_Elapsed!" + System.Environment.NewLine + ex.Message);
          }
        }


        /// <summary>
        /// Spouštím Timer v MainActivitě pro Foto, pokud je aktivovaný přepínač s fotografovaním tachometru, tak každých
        /// 30 sekund kontroluji, zda není potředa pořídit fotografii...
        /// </summary>
        private void TimerTachometrFoto_Elapsed(object sender, ElapsedEventArgs e)
        {
          try
          {
            // Resets the period to 30,000 ms, which is 30 seconds.
            GlobalVars.timerTachometrFoto.Interval = 30000;

            // The photo check runs only when the current list requires photographing the
            // tachometer.
            if (GlobalVars.Aktualni_soupiska_Fotit_tachometr)
            {
              Task.Run(() => FotografovatTachometr_Spustit_Kontrola(false));
            }
          }
          catch (Exception ex)
          {
            Funkce.ShowToast("Chyba TimerTachometrFoto_Elapsed!" + System.Environment.NewLine + ex.Message, IsToastLength_Short: true);
            Funkce.ErrorLogZapisZaznam(1, "Chyba TimerTachometrFoto_Elapsed!" + System.Environment.NewLine + ex.Message);
          }
        }

        /// <summary>
        /// Timer, který resetuje Wakelock pro Main activitu po každých 5 sekundách
        /// </summary>
        private void TimerWakelockMainActivity_Elapsed(object sender, ElapsedEventArgs e)
        {
          try
          {
            // Keeps the period at 5,000 ms.
            GlobalVars.TimerWakelockMainActivity.Interval = 5000;

            RunOnUiThread(() =>
            {
              // dříve to bylo Android.Views.WindowManagerFlags.KeepScreenOn... ale UBRALO mi to 10 % baterie
              this.Window.SetFlags(0 , 0);
              this.Window.AddFlags(0);
              // The window-flag calls above pass zero and so change no flags. Keeping the device
              // awake rests on these wake locks and the UserActivity call, which reports activity
              // at the current uptime so the screen timeout starts over.
              wakeLock_dim.Acquire();
              wakeLock_partial.Acquire();
              power_manager.UserActivity(SystemClock.UptimeMillis(), true);

            }); 
          }
          catch (Exception ex)
          {
            Funkce.ShowToast("Chyba TimerWakelockMainActivity_Elapsed!" + System.Environment.NewLine + ex.Message, IsToastLength_Short: true);
            Funkce.ErrorLogZapisZaznam(1, "Chyba TimerWakelockMainActivity_Elapsed!" + System.Environment.NewLine + ex.Message);
          }
          
        }
      

        /// <summary>
        /// Metoda aktualizuje logo v hlavní liště pro odesílání dat
        /// </summary>
        private void StatusTeckaNastavit()
        {
          try
          {
            // Starts as true; any failed check below clears it, and the green logo appears only if
            // every check passes.
            bool vseOk = true;

            // díky tomuto bude problikávat a lépe to obnovovat
            this.RunOnUiThread(()=> { ToolbarHlavniMenu_subtitle_nastavit(""); });

            // kontrola datumu Odeslání neprovedených akcí...
            if ((System.DateTime.Now - GlobalVars.DatumCasPoslednihoOdeslaniNeprovedenychAkci).TotalMinutes > 2)
            {
              // This uses a 2-minute threshold, much shorter than the health check's 20 minutes,
              // and also clears the in-progress sending flag.
              vseOk = false;
              GlobalVars.AktualneOdesilam_NeprovedeneAkceGPS = false;
            }

            // LTE připojení
            if (IsLTEconnected() == false && IsWifiConnected() == false)
            {
              // Having neither LTE nor Wi-Fi alone is enough to show the problem logo.
              vseOk = false;
            }

            int pocet = 0;

            // This is the cutoff for both counts. Only records with Datum_p earlier than two
            // minutes ago count, so an action stamped 90 seconds ago is ignored, while one from 3
            // minutes ago turns the logo red.
            DateTime naDatum = DateTime.Now.AddMinutes(-2);

            try
            {
              // Database queries are serialised through CollisionLock. Monitor locks are
              // re-entrant, so taking the same lock again on this thread does not block.
              lock (GlobalVars.CollisionLock)
              {
                lock (GlobalVars.CollisionLock)
                {
                  pocet = GlobalVars.Databaze.ExecuteScalar<int>("Select count(*) From NeprovedeneAkce where Datum_p<?", naDatum);
                }
              }
            }
            catch (Exception ex)
            {
              // If the query fails, the count is treated as zero, so a database error alone does
              // not change the logo; it is logged at level 2.
              pocet = 0;
              Funkce.ErrorLogZapisZaznam(2, "Nepovedlo se získat počet neodeslaných GPS akcí z DB: " + ex.Message);
            }

            if (pocet > 0)
            {
              vseOk = false;
            }

            // FOTO - započítávám jen neodeslané Fotografie

            try
            {
              lock (GlobalVars.CollisionLock)
              {
                lock (GlobalVars.CollisionLock)
                {
                  // Counts photos whose upload status is anything other than 1 and that are older
                  // than the cutoff; pocet is reused for this result.
                  pocet = GlobalVars.DatabazeFoto.ExecuteScalar<int>("Select count(*) From ZasilkaFoto where FotoOdeslanoWWW_status<>? and Datum_p<?", 1, naDatum);
                }
              }
            }
            catch (Exception ex)
            {
              pocet = 0;
              Funkce.ErrorLogZapisZaznam(2, "Nepovedlo se získat počet neodeslaných FOTO akcí z DB: " + ex.Message);
            }

            if (pocet > 0)
            {
              vseOk = false;
            }

            // The logo is set on the UI thread once both counts are known. If setting it fails,
            // only a toast and a log entry result.
            this.RunOnUiThread(() =>
            {
              try
              {
                if (vseOk)
                {
                  toolbarHlavniMenu.SetLogo(Resource.Mipmap.ic_status_ok_64_white);
                }
                else
                {
                  toolbarHlavniMenu.SetLogo(Resource.Mipmap.ic_status_nok_64_white);
                }               
              }
              catch (Exception exx)
              {
                Funkce.ShowToast("Chyba nastavení loga do hlavní lišty." + System.Environment.NewLine + exx.Message, IsToastLength_Short: true);
                Funkce.ErrorLogZapisZaznam(2, "Chyba nastavení loga do hlavní lišty: " + exx.Message);
              }
            });
            
          }
          catch (Exception ex)
          {
            // Exceptions thrown outside the inner catches are reported at level 1 and leave the
            // logo unchanged.
            Funkce.ShowToast("Chyba StatusTeckaNastavit!" + System.Environment.NewLine + ex.Message, IsToastLength_Short: true);
            Funkce.ErrorLogZapisZaznam(1, "Chyba StatusTeckaNastavit!" + System.Environment.NewLine + ex.Message);
          }
        }
    }
}
