/*
 * Shows the app's error log from the database, filtered by type, and can switch to a live status
 * view of the GPS position and counts of pending actions. Each error-log button runs
 * ErrorLogZobrazit, which clears the refresh flag, loads rows on a background task and swaps the
 * progress bar back for the text field on the UI thread. The GPS button sets the volatile flag
 * gpsObnovaAktivni, refreshes once and starts a 2000 ms timer whose ticks call NactiGpsInfoAkce
 * from a thread-pool thread. Two text fields edit the GPS interval and the averaging count, and
 * valid values are saved to GlobalVars and shared preferences. Every database read is done under
 * GlobalVars.CollisionLock.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Content;
using Android;



namespace Spedice
{

    /// <summary>
    /// SingleInstance keeps at most one instance of this screen, and the orientation is fixed to
    /// portrait.
    /// </summary>
    [Activity(Label = "Log Spedice", Icon = "@mipmap/ic_spedice_oble_ridic", Theme = "@style/ThemeSpedice", LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, MainLauncher = false)]
    public class LogSpedice : Activity
    {
        /// <summary>
        /// Input for the GPS interval in milliseconds. It is read by both TextChanged handlers,
        /// because each one checks the combination of both fields.
        /// </summary>
        private EditText editText_log_GPS_interval_ms;
        /// <summary>
        /// Input for the number of GPS positions to average. It is also read by both handlers.
        /// </summary>
        private EditText editText_log_GPS_prumejruj_pocet_poloh;


        /// <summary>
        /// Shared output field. It shows either the error-log text or the GPS status text,
        /// whichever was requested last.
        /// </summary>
        private EditText etxtLog;
        /// <summary>
        /// Shown in place of etxtLog while ErrorLogZobrazit loads rows in the background.
        /// </summary>
        private ProgressBar progressBarLog;


        /// <summary>
        /// Drives the periodic GPS status refresh. It is created disabled, enabled by the GPS
        /// button, disabled by every error-log button, and disposed in OnDestroy.
        /// </summary>
        private System.Timers.Timer TimerButtonGPS;
        /// <summary>
        /// Written on the UI thread and read on the timer's thread-pool thread and inside posted UI
        /// actions, hence volatile. While it is false, pending GPS refreshes neither write text nor
        /// re-arm the timer.
        /// </summary>
        private volatile bool gpsObnovaAktivni;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            // The flag is set for as long as this activity exists and is cleared in OnDestroy.
            GlobalVars.Aktualne_mam_otevreny_log_neodesilat = true;


            // RequestFeature must run before any content is set, and Android throws if it is
            // called too late. The empty catch lets the screen open with its title bar in that
            // case.
            try
            {
                Window.RequestFeature(WindowFeatures.NoTitle);
            }
            catch (Exception eLog)
            {
            }

            try
            {
                SetContentView(Resource.Layout.LogSpediceXML);

                #region TIMER
                // Ticks every 2000 ms, but the Elapsed handler turns AutoReset's repetition into
                // one tick at a time by disabling and re-enabling the timer itself.
                TimerButtonGPS = new System.Timers.Timer()
                {
                    Interval = 2000,
                    AutoReset = true,
                    Enabled = false

                };
                TimerButtonGPS.Elapsed += TimerButtonGPS_Elapsed;
                #endregion TIMER


                //Najdeme zobrazovací prvky
                var txtViewVerzeAppLogSpedice = FindViewById<TextView>(Resource.Id.textVersionAppLogSpedice);
                txtViewVerzeAppLogSpedice.Text = "Log systému v. " + GlobalVars.VerzeNazev;

                var ibLogSpediceZpet = FindViewById<ImageButton>(Resource.Id.ibLogSpediceZpet);
                var btnErrorInfo = FindViewById<Button>(Resource.Id.btnErrorInfo);
                var btnErrorByry = FindViewById<Button>(Resource.Id.btnErrorByry);
                var btnErrorSluzba = FindViewById<Button>(Resource.Id.btnErrorSluzba);
                var btnErrorFoto = FindViewById<Button>(Resource.Id.btnErrorFoto);
                var btnLogNacistGPS = FindViewById<Button>(Resource.Id.btnLogNacistGPS);

                // Cleared here and then filled by the ErrorLogZobrazit(-1, -1) call at the end of
                // OnCreate.
                etxtLog = FindViewById<EditText>(Resource.Id.etxtLog);
                etxtLog.Text = "";
                etxtLog.Visibility = Android.Views.ViewStates.Visible;

                editText_log_GPS_interval_ms = FindViewById<EditText>(Resource.Id.editText_log_GPS_interval_ms);
                editText_log_GPS_interval_ms.Text = GlobalVars.GPS_interval_ms.ToString();
                // The handler is attached after the stored value is written into the field, so
                // filling the field does not trigger a save or a toast.
                editText_log_GPS_interval_ms.TextChanged += EditText_log_GPS_interval_ms_TextChanged;

                editText_log_GPS_prumejruj_pocet_poloh = FindViewById<EditText>(Resource.Id.editText_log_GPS_prumejruj_pocet_poloh);
                editText_log_GPS_prumejruj_pocet_poloh.Text = GlobalVars.GPS_prumejruj_pocet_poloh.ToString();
                // Attached after the initial value is set, for the same reason as the interval
                // field.
                editText_log_GPS_prumejruj_pocet_poloh.TextChanged += EditText_log_GPS_prumejruj_pocet_poloh_TextChanged;



                progressBarLog = FindViewById<ProgressBar>(Resource.Id.progressBarLog);
                progressBarLog.Visibility = ViewStates.Gone;

                ibLogSpediceZpet.Click += delegate
                {
                    Finish();

                };

                // Each error-log button first loads its rows, which also clears gpsObnovaAktivni,
                // and then stops the timer. A GPS refresh that is already queued then skips
                // writing over the log text. This one passes -1, which shows every row.
                btnErrorInfo.Click += delegate
                {
                    ErrorLogZobrazit(-1, -1);
                    TimerButtonGPS.Enabled = false;

                };

                // Passes two types, so rows of type 0 or type 3 are shown.
                btnErrorByry.Click += delegate
                {
                    ErrorLogZobrazit(0, 3);
                    TimerButtonGPS.Enabled = false;

                };

                btnErrorSluzba.Click += delegate
                {
                    ErrorLogZobrazit(1, -1);
                    TimerButtonGPS.Enabled = false;

                };

                btnErrorFoto.Click += delegate
                {
                    ErrorLogZobrazit(2, -1);
                    TimerButtonGPS.Enabled = false;

                };

                btnLogNacistGPS.Click += BtnLogNacistGPS_Click;



                // The screen opens on the unfiltered error log.
                ErrorLogZobrazit(-1, -1);
            }
            catch (Exception eLog)
            {
                // A failure anywhere in setup is written to the error log with type 1 and shown as
                // a toast. The screen stays open, possibly with some handlers unattached.
                Funkce.ErrorLogZapisZaznam(1, "Chyba startu LogFofr aktivity!" + System.Environment.NewLine + eLog.Message);
                Funkce.ShowToast("Chyba startu LogFofr aktivity!" + System.Environment.NewLine + eLog.Message, false);
            }
        }


        #region EditText_interval_GPS - NÁSTROJE

        /// <summary>
        /// Checks both fields on each keystroke. A count of 3 or more is saved. A count of 1 or 2
        /// only shows a warning and saves nothing. A count of 0 or less resets the global to 5 and
        /// saves that, but the text field is not rewritten.
        /// </summary>
        private void EditText_log_GPS_prumejruj_pocet_poloh_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            try
            {
                int interval_GPS_neni_ok = Funkce.StringToInt(editText_log_GPS_interval_ms.Text);
                int pocet_poloh_neni_ok = Funkce.StringToInt(editText_log_GPS_prumejruj_pocet_poloh.Text);


                //Když je pocet_poloh zadán OK tak ukládáme
                if (pocet_poloh_neni_ok >= 3)
                {
                    GlobalVars.GPS_prumejruj_pocet_poloh = pocet_poloh_neni_ok;
                    Funkce.Shared_preferences_int_ulozit("GPS_prumejruj_pocet_poloh", GlobalVars.GPS_prumejruj_pocet_poloh, ApplicationContext);
                }
                else if (pocet_poloh_neni_ok > 0)
                {
                    Funkce.ShowToast("Počet poloh pro výpočet průměru je příliš nízký, nastavte min. 3 GPS polohy.", false);
                }
                else
                {
                    GlobalVars.GPS_prumejruj_pocet_poloh = 5;
                    Funkce.Shared_preferences_int_ulozit("GPS_prumejruj_pocet_poloh", GlobalVars.GPS_prumejruj_pocet_poloh, ApplicationContext);
                }




                // The toast uses the raw field values, so it appears only when both are valid. For
                // example, 1500 ms and 3 positions give 1500 × 3 / 1000 = 4.5 seconds between
                // saved positions.
                if (interval_GPS_neni_ok >= 100 && pocet_poloh_neni_ok >= 3)
                {
                    Funkce.ShowToast("GPS poloha bude ukládána každých " + (Math.Round(((float)interval_GPS_neni_ok * (float)pocet_poloh_neni_ok) / (float)1000, 1)).ToString() + " sekund. Restartuje aplikaci pro použití změn ve službě.", false);
                }

            }
            catch (Exception eonTextChanged)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba EditText_log_GPS_prumejruj_pocet_poloh_TextChanged!" + System.Environment.NewLine + eonTextChanged.Message);
                Funkce.ShowToast("Chyba EditText_log_GPS_prumejruj_pocet_poloh_TextChanged!" + System.Environment.NewLine + eonTextChanged.Message, false);
            }
        }

        /// <summary>
        /// Mirrors the count handler with a minimum of 100 ms. For example, 50 shows a warning
        /// without saving, 0 or less resets the global to 1000 ms and saves it, and 250 is saved as
        /// typed.
        /// </summary>
        private void EditText_log_GPS_interval_ms_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            try
            {
                int interval_GPS_neni_ok = Funkce.StringToInt(editText_log_GPS_interval_ms.Text);
                int pocet_poloh_neni_ok = Funkce.StringToInt(editText_log_GPS_prumejruj_pocet_poloh.Text);


                //Když je interval v ms zadán OK tak ukládáme
                if (interval_GPS_neni_ok >= 100)
                {
                    GlobalVars.GPS_interval_ms = interval_GPS_neni_ok;
                    Funkce.Shared_preferences_int_ulozit("GPS_interval_ms", GlobalVars.GPS_interval_ms, ApplicationContext);
                }
                else if (interval_GPS_neni_ok > 0)
                {
                    Funkce.ShowToast("Interva je příliš nízký, nastavte min. 100 ms.", false);
                }
                else
                {
                    GlobalVars.GPS_interval_ms = 1000;
                    Funkce.Shared_preferences_int_ulozit("GPS_interval_ms", GlobalVars.GPS_interval_ms, ApplicationContext);
                }



                // No toast appears after a reset to 1000, because the raw field value that failed
                // the check is what this condition tests.
                if (interval_GPS_neni_ok >= 100 && pocet_poloh_neni_ok >= 3)
                {
                    Funkce.ShowToast("GPS poloha bude ukládána každých " + (Math.Round(((float)interval_GPS_neni_ok * (float)pocet_poloh_neni_ok) / (float)1000, 1)).ToString() + " sekund. Restartuje aplikaci pro použití změn ve službě.", false);
                }

            }
            catch (Exception eonTextChanged)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba EditText_log_GPS_interval_ms_TextChanged!" + System.Environment.NewLine + eonTextChanged.Message);
                Funkce.ShowToast("Chyba EditText_log_GPS_interval_ms_TextChanged!" + System.Environment.NewLine + eonTextChanged.Message, false);
            }
        }

        #endregion EditText_interval_GPS - NÁSTROJE



        #region GPS INFO

        /// <summary>
        /// The flag is set before the first refresh so that the UI actions it posts pass their flag
        /// check. The timer then repeats the refresh every 2000 ms plus the run time.
        /// </summary>
        private void BtnLogNacistGPS_Click(object sender, EventArgs e)
        {
            gpsObnovaAktivni = true;
            NactiGpsInfoAkce();
            TimerButtonGPS.Enabled = true;
        }
        /// <summary>
        /// Can run on the UI thread (button click) or a thread-pool thread (timer tick). It reads
        /// three pending-item counts and then posts the status text to the UI thread. If a count
        /// fails, a dialog is posted, the failure is logged with type 2, and that count is shown as
        /// 0.
        /// </summary>
        private void NactiGpsInfoAkce()
        {

            //Počet neprovedených akcí
            int pocet_neprovedenych_akci = 0;
            try
            {
                lock (GlobalVars.CollisionLock)
                {
                    pocet_neprovedenych_akci = GlobalVars.Databaze.ExecuteScalar<int>("Select count(*) From NeprovedeneAkce");
                }
            }
            catch (Exception eDatabaze)
            {
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("Chyba načtení počtu neprovedených akcí z databáze!").SetMessage(eDatabaze.Message).SetPositiveButton("OK", (senderAlert, args) => { }).Show();
                });

                Funkce.ErrorLogZapisZaznam(2, "Chyba načtení počtu neprovedených akcí z databáze: " + eDatabaze.Message);
            }



            //Počet neprovedených akcí FOTO
            int pocet_neprovedenych_akci_foto = 0;
            try
            {
                lock (GlobalVars.CollisionLock)
                {
                    // Counts photo rows whose FotoOdeslanoWWW_status is anything other than 1.
                    pocet_neprovedenych_akci_foto = GlobalVars.DatabazeFoto.ExecuteScalar<int>("Select count(*) From ZasilkaFoto where FotoOdeslanoWWW_status<>?", 1);
                }
            }
            catch (Exception eDatabaze)
            {
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("Chyba načtení počtu neprovedených akcí FOTO z databáze!").SetMessage(eDatabaze.Message).SetPositiveButton("OK", (senderAlert, args) => { }).Show();
                });

                Funkce.ErrorLogZapisZaznam(2, "Chyba načtení počtu neprovedených akcí FOTO z databáze: " + eDatabaze.Message);
            }




            //Počet neprovedených akcí zmena Zboží
            int pocet_neprovedenych_akci_zmenaZbozi = 0;
            try
            {
                lock (GlobalVars.CollisionLock)
                {
                    // Counts goods-change rows whose OdeslanoWWW is false.
                    pocet_neprovedenych_akci_zmenaZbozi = GlobalVars.Databaze.ExecuteScalar<int>("Select count(*) From ZasilkaZboziZmeneno where OdeslanoWWW=?", false);
                }
            }
            catch (Exception eDatabaze)
            {
                RunOnUiThread(() =>
                {
                    new AlertDialog.Builder(this).SetTitle("Chyba načtení počtu neprovedených akcí změny zboží z databáze!").SetMessage(eDatabaze.Message).SetPositiveButton("OK", (senderAlert, args) => { }).Show();
                });

                Funkce.ErrorLogZapisZaznam(2, "Chyba načtení počtu neprovedených akcí změny zboží z databáze: " + eDatabaze.Message);
            }



            //Načtení GPS infoure
            try
            {

                // With no known location, only the distance, the three counts and the last-send
                // time are shown, after an error line.
                if (GlobalVars.GpsCurrentLocation == null)
                {
                    RunOnUiThread(() =>
                    {
                        // Checked inside the posted action, not only before posting. If an
                        // error-log button clears the flag in between, this stale GPS text does
                        // not overwrite the log.
                        if (!gpsObnovaAktivni) return;
                        etxtLog.Text = "CHYBA GPS: nebyla detekována GPS poloha" + System.Environment.NewLine;

                        etxtLog.Text += "Ujetá vzdálenost:    " + (Math.Round((GlobalVars.GpsVzdalenostKmCelkem), 1)).ToString() + " km" + System.Environment.NewLine;

                        etxtLog.Text += "Neprovedených akcí:  " + pocet_neprovedenych_akci.ToString() + System.Environment.NewLine;
                        etxtLog.Text += "Neprovedených akcí FOTO:  " + pocet_neprovedenych_akci_foto.ToString() + System.Environment.NewLine;
                        etxtLog.Text += "Neprovedených akcí Změna zboží: " + pocet_neprovedenych_akci_zmenaZbozi.ToString() + System.Environment.NewLine;

                        // ToShortTimeString shows only the time of day of the last send, without
                        // the date.
                        etxtLog.Text += "Čas posledního odeslání akcí: " + GlobalVars.DatumCasPoslednihoOdeslaniNeprovedenychAkci.ToShortTimeString();
                    });
                }
                else
                {

                    RunOnUiThread(() =>
                    {
                        if (!gpsObnovaAktivni) return;

                        etxtLog.Text = "";

                        etxtLog.Text += "Provider:                                  " + GlobalVars.GpsCurrentLocation.Provider + System.Environment.NewLine;

                        etxtLog.Text += "Pozice:                                     " + GlobalVars.GpsCurrentLocation.Latitude.ToString() + ", " + GlobalVars.GpsCurrentLocation.Longitude.ToString() + System.Environment.NewLine;

                        // Location.Speed is in metres per second, and multiplying by 3.6 converts
                        // it to km/h. For example, 10 m/s is shown as 36 km/h.
                        etxtLog.Text += "Rychlost:                                  " + (Math.Round((GlobalVars.GpsCurrentLocation.Speed * 3.6), 1)).ToString() + " km/hod" + System.Environment.NewLine;

                        etxtLog.Text += "Přesnost:                                  " + (Math.Round((GlobalVars.GpsCurrentLocation.Accuracy), 1)).ToString() + " m" + System.Environment.NewLine;

                        etxtLog.Text += "Ujetá vzdálenost:                     " + (Math.Round((GlobalVars.GpsVzdalenostKmCelkem), 1)).ToString() + " km" + System.Environment.NewLine;

                        etxtLog.Text += "Neprovedených akcí:              " + pocet_neprovedenych_akci.ToString() + System.Environment.NewLine;
                        etxtLog.Text += "Neprovedených akcí FOTO:   " + pocet_neprovedenych_akci_foto.ToString() + System.Environment.NewLine;
                        etxtLog.Text += "Neprovedených akcí Změna zboží: " + pocet_neprovedenych_akci_zmenaZbozi.ToString() + System.Environment.NewLine;
                        etxtLog.Text += "Čas posledního odeslání akcí: " + GlobalVars.DatumCasPoslednihoOdeslaniNeprovedenychAkci.ToShortTimeString();
                    });
                }

            }
            catch (Exception e)
            {
                new AlertDialog.Builder(this).SetTitle("Chyba zobrazení GPS info v logu!").SetMessage(e.Message).SetPositiveButton("OK", (senderAlert, args) => { }).Show();

                Funkce.ErrorLogZapisZaznam(1, "Chyba zobrazení GPS info v logu: " + e.Message);
            }
        }
        #endregion GPS INFO


        #region TIMER
        /// <summary>
        /// Runs on a thread-pool thread, so NactiGpsInfoAkce posts its text through RunOnUiThread.
        /// </summary>
        private void TimerButtonGPS_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The timer fires on a thread-pool thread and AutoReset is on, so it is switched off
            // while a refresh runs. This stops a slow database count from overlapping the next
            // tick. It is switched back on afterwards while the refresh is still wanted, which
            // makes the gap between refreshes 2000 ms plus the time the refresh takes.
            var timer = (System.Timers.Timer)sender;
            timer.Enabled = false;

            // An error-log button or OnDestroy may have cleared the flag after this tick was
            // queued. In that case the timer stays off.
            if (!gpsObnovaAktivni)
                return;

            NactiGpsInfoAkce();

            // If OnDestroy disposed the timer while this tick was running, setting Enabled throws
            // ObjectDisposedException, which is ignored here.
            try
            {
                if (gpsObnovaAktivni)
                    timer.Enabled = true;
            }
            catch (ObjectDisposedException) { }
        }
        #endregion TIMER





        /// <summary>
        /// typ below 0 loads all rows. Otherwise rows whose Typ equals typ or typ_optional are
        /// loaded. With the default -1 as the second value, that filter matches only typ unless
        /// rows with Typ -1 exist. The query and text building run on a background task, and the
        /// continuation shows the result.
        /// </summary>
        private void ErrorLogZobrazit(int typ, int typ_optional = -1)
        {
            // Clearing the flag first stops any running or queued GPS refresh from replacing the
            // log text or re-arming the timer.
            gpsObnovaAktivni = false;
            List<ErrorLog> logList = new List<ErrorLog>();


            // Show progress dialog
            etxtLog.Visibility = ViewStates.Gone;
            progressBarLog.Visibility = ViewStates.Visible;


            string textLog = "";

            // textLog and logList are captured by both lambdas. The continuation runs only after
            // this task finishes, so it reads the final text.
            Task.Factory.StartNew(() =>
            {
                // Background operation...
                try
                {
                    lock (GlobalVars.CollisionLock)
                    {
                        // Rows are ordered by Datum_p descending, so the newest entries come first
                        // and survive the cap below.
                        if (typ < 0)
                        {
                            lock (GlobalVars.CollisionLock)
                            {
                                logList = GlobalVars.Databaze.Query<ErrorLog>("Select * From ErrorLog order by Datum_p desc");
                            }
                        }
                        else
                        {
                            lock (GlobalVars.CollisionLock)
                            {
                                logList = GlobalVars.Databaze.Query<ErrorLog>("Select * From ErrorLog where (Typ=? or Typ=?) order by Datum_p desc", typ, typ_optional);
                            }
                        }
                    }
                }
                catch (Exception eOpenLog)
                {
                    // If the query fails, logList stays the empty list created above, so the text
                    // becomes the no-matching-record message after the dialog.
                    RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this).SetTitle("Chyba načítání LOGu z databáze!").SetMessage(eOpenLog.Message).SetPositiveButton("OK", (senderAlert, args) => { }).Show();

                        Funkce.ErrorLogZapisZaznam(2, "Chyba načítání LOGu z databáze: " + eOpenLog.Message);
                    });
                }


                try
                {
                    textLog = "";
                    int PocetZaznamu = 0;
                    foreach (var item in logList)
                    {
                        // Each entry is its date in the current culture's general format ("G"),
                        // its description, and a blank line.
                        textLog += item.Datum_p.ToString("G") + System.Environment.NewLine + item.Popis + System.Environment.NewLine + System.Environment.NewLine;
                        PocetZaznamu++;

                        // The counter is incremented before this check, so the loop stops after
                        // appending the 501st row. At most 501 entries are shown.
                        if (PocetZaznamu > 500)
                            break;
                    }
                    // Only an empty result replaces the text with the no-matching-record message.
                    if (logList.Count == 0)
                        textLog = "V databázi není žádný odpovídající záznam...";
                }
                catch (Exception eOpenLog)
                {
                    RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(this).SetTitle("Chyba kopírování zobrazení LOGu!").SetMessage(eOpenLog.Message).SetPositiveButton("OK", (senderAlert, args) => { }).Show();

                        Funkce.ErrorLogZapisZaznam(1, "Chyba kopírování zobrazení LOGu: " + eOpenLog.Message);
                    });
                }
            }).ContinueWith(task =>
            {
                // Restores the text field, hides the progress bar and shows the built text, or an
                // empty string if building it failed.
                RunOnUiThread(() =>
                {
                    progressBarLog.Visibility = ViewStates.Gone;
                    etxtLog.Visibility = ViewStates.Visible;
                    etxtLog.Text = textLog;
                });
            },
              TaskScheduler.FromCurrentSynchronizationContext());

        }



        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Clears the flag that was set in OnCreate.
            GlobalVars.Aktualne_mam_otevreny_log_neodesilat = false;

            try
            {
                // The timer is stopped before Dispose, and the field is set to null afterwards. A
                // tick already running sees the cleared refresh flag and does not restart it.
                gpsObnovaAktivni = false;
                TimerButtonGPS.Enabled = false;
                TimerButtonGPS.Dispose();
                TimerButtonGPS = null;
            }
            catch { }
        }
    }
}
