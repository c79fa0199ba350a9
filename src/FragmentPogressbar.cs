/*
 * Shows a dialog that cannot be cancelled, downloads an installer from a URL, reports progress and
 * hands the saved local path to subscribers. OnCreateView inflates the layout and caches its
 * views. OnActivityCreated sets up the window and then starts the download with the two paths from
 * GlobalVars, so both must be set before the dialog is shown. A WebClient progress handler
 * throttles the UI updates. The completion handler sorts errors by their message text, rejects
 * results that are too small, writes the bytes on a background task and raises
 * OnFragmentProgressbarHotovo before dismissing.
 */
using System;
using System.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Android.Graphics;
using Android.Gms.Common.Apis;
using System.IO;
using Android.Content;
using System.Threading.Tasks;
using Android.Runtime;
using Java.IO;

namespace Spedice
{
    /// <summary>
    /// Dialog fragment that lives for one download: every outcome in the completion handler ends in
    /// Dismiss, either directly or from an alert's OK button.
    /// </summary>
    class FragmentPogressbar : Android.Support.V4.App.DialogFragment
    {
        /// <summary>
        /// These stay null if OnCreateView throws, and the download then fails with a
        /// NullReferenceException that OnActivityCreated's catch reports.
        /// </summary>
        TextView textView_progressbar_nadpis, textView_progressbar_info, textView_prubeh_stahovani;
        ProgressBar progressbar_prubeh;
        /// <summary>
        /// Raised only after the bytes are written and the file exists, with status STAHOVANI_OK
        /// and the local path; failures only toast, log and dismiss.
        /// </summary>
        public event EventHandler<OnFragmenProgressbarEventArgs> OnFragmentProgressbarHotovo;

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            Android.Views.View view = null;
            try
            {
                base.OnCreateView(inflater, container, savedInstanceState);
                view = inflater.Inflate(Resource.Layout.fragment_progressbar_novaverze, container, false);

                textView_progressbar_nadpis = view.FindViewById<Android.Widget.TextView>(Resource.Id.textView_progressbar_nadpis);
                textView_progressbar_nadpis.Text = "Stahování nové verze programu";
                textView_progressbar_info = view.FindViewById<TextView>(Resource.Id.textView_progressbar_info);
                textView_progressbar_info.Text = "Po stažení bude program ukončen a bude spuštěna instalace...";
                textView_prubeh_stahovani = view.FindViewById<Android.Widget.TextView>(Resource.Id.textView_prubeh_stahovani);
                textView_prubeh_stahovani.Text = "Staženo: ... z ... ";
                progressbar_prubeh = view.FindViewById<Android.Widget.ProgressBar>(Resource.Id.progressbar_prubeh);

            }
            catch (System.Exception ex)
            {
                // Errors are only reported here; the method still returns whatever view exists,
                // possibly null.
                Funkce.ShowToast("Chyba tvorby formuláře stahování nové verze programu!" + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba tvorby formuláře stahování nové verze programu: " + ex.Message);
            }
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            try
            {
                // RequestFeature must run before base.OnActivityCreated, because the base call
                // sets the dialog's content and Android rejects feature requests after content is
                // added.
                Dialog.Window.RequestFeature(WindowFeatures.NoTitle);
                base.OnActivityCreated(savedInstanceState);

                Dialog.Window.Attributes.WindowAnimations = Resource.Style.dialog_animation_scale;
                Dialog.SetCancelable(false); //nelze vypnout neklikem mimo dialogove okno
                Dialog.SetCanceledOnTouchOutside(false); //nelze vypnout klikem mimo dialogove okno
            }
            catch (System.Exception ex)
            {
                // A failure while setting up the window is reported but does not stop the download
                // attempt below.
                new Android.App.AlertDialog.Builder(this.Context)
                .SetTitle("Chyba Fragment Progressbar!")
                .SetMessage(ex.Message)
                .SetPositiveButton("OK", (senderAlert, args) => { return; })
                .Show();
                Funkce.ShowToast("Chyba Fragment Progressbar! " + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba Fragment Progressbar: " + ex.Message);
            }

            //stahovani nové verze příslušného programu
            try
            {
                // The first static input is the download URL and the second is the local file
                // path.
                Stahni_novou_verzi_z_www_a_spust(GlobalVars.FragmentPogressbar_vstup1, GlobalVars.FragmentPogressbar_vstup2);
            }
            catch (System.Exception ex)
            {
                // Exceptions other than WebException end up here, such as a malformed URL rejected
                // by the Uri constructor; unlike the WebException path, this one leaves the dialog
                // open.
                Funkce.ShowToast("Chyba při stahování nové verze programu! " + System.Environment.NewLine + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba při stahování nové verze programu: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns as soon as the download starts; all later work runs in the two handlers, which
        /// are registered before DownloadDataAsync so that no event is missed.
        /// </summary>
        internal void Stahni_novou_verzi_z_www_a_spust(string cesta_na_www, string cesta_na_local_ulozit)
        {
            try
            {
                WebClient client = new WebClient();
                // NoCacheNoStore forces a fresh copy from the server rather than a cached one.
                client.CachePolicy = new System.Net.Cache.RequestCachePolicy(
                    System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                // A malformed address throws before anything is deleted; after that, any existing
                // file at the target path is removed, so the later File.Exists check can only pass
                // for a file written by this download.
                var file_url = new Uri(cesta_na_www);

                //smazat (přepsat) při dřívější existenci souboru instalátoru
                if (System.IO.File.Exists(cesta_na_local_ulozit))
                    System.IO.File.Delete(cesta_na_local_ulozit);

                //zobrazit progressbar (pak je nutné dát nastavit hodnotu progressbar.Max, aby se zobrazoval správný %)
                progressbar_prubeh.Visibility = ViewStates.Visible;
                // Determinate mode with Max 100 makes Progress a whole percentage from 0 to 100.
                progressbar_prubeh.Indeterminate = false;
                progressbar_prubeh.Max = 100;
                progressbar_prubeh.Progress = 0;

                // Counter shared by all progress events, touched only inside RunOnUiThread; it
                // climbs from 1 to 31 and then resets, so the text and bar refresh on every 31st
                // event.
                var frekvence_multiplicator = 1; //cast - iterator pro zpožďění updatu textu a progressbaru
                client.DownloadProgressChanged += (s, e) => //zkouška ukázalo, že průběh stahování volá event asi 5x za sekundu, cca 30.000kB za sekundu
                {
                    try
                    {
                        // Activity is null once the fragment is detached, and the update is then
                        // skipped.
                        Activity?.RunOnUiThread(() =>
                        {
                            var celkem_bajtu = e.TotalBytesToReceive;
                            // TotalBytesToReceive is -1 when the server sends no length; the fixed
                            // 19500000 then serves as the denominator, so the bar is only an
                            // estimate.
                            if (celkem_bajtu <= 0)
                                celkem_bajtu = 19500000;

                            if (frekvence_multiplicator <= 30) //1 - za 2 sek, 30 za 1 minutu (2 x setkundu)
                                frekvence_multiplicator += 1; 
                            else
                            {
                                frekvence_multiplicator = 1;
                                if (celkem_bajtu > 0)
                                {
                                    // Example: 4,200,000 of 19,500,000 bytes gives 21.54, which
                                    // the int cast truncates to 21, and the text shows 4.2 MB of
                                    // 19.5 MB in decimal megabytes.
                                    var hodnota1 = (int)((double)e.BytesReceived / (double)celkem_bajtu * 100);
                                    textView_prubeh_stahovani.Text = "Staženo: " + Math.Round(((double)e.BytesReceived / (double)1000000), 1) + " MB z " +
                                    Math.Round(((double)celkem_bajtu / (double)1000000), 1) + " MB";
                                    progressbar_prubeh.Progress = hodnota1;
                                }
                            }
                        });

                    }
                    catch (System.Exception ex)
                    {
                        Funkce.ShowToast("Chyba při průběhu stahování nové verze programu (DownloadProgressChanged)!" + ex.Message, false);
                        Funkce.ErrorLogZapisZaznam(1, "Chyba při průběhu stahování nové verze programu (DownloadProgressChanged): " + ex.Message);
                    }
                };

                Funkce.ErrorLogZapisZaznam(0, "Stahování nové verze programu..");
                client.DownloadDataCompleted += (s, e) =>
                {
                    try
                    {
                        // Disposing first is possible because e.Result is a byte array held by the
                        // event args and stays readable.
                        client.Dispose();
                        if (e.Error != null) //chyba při internetovém spojení
                        {
                            // Errors are matched on substrings of the message, so the branch
                            // chosen depends on the exact wording the runtime uses, and the first
                            // match wins.
                            if (e.Error.Message.Contains("Network is unreachable") || e.Error.Message.Contains("NameResolutionFailure") ||
                                e.Error.Message.Contains("Connection refused") || e.Error.Message.Contains("Connection timed out") ||
                                e.Error.Message.Contains("The operation has timed out") || e.Error.Message.Contains("ReceiveFailure") ||
                                e.Error.Message.Contains("Network subsystem is down") || e.Error.Message.Contains("No route to host"))
                            {
                                Funkce.ErrorLogZapisZaznam(0, "CHYBA internetu při stažení souboru s novou verzí: " + e.Error.Message);
                                Funkce.ShowToast("Není připojení na internet. Soubor s novou verzí nebyl stažen.", false);
                                Dismiss();
                            }
                            else if (e.Error.Message.Contains("TrustFailure") && e.Error.Message.Contains("Authentication failed")) //nesedí certifikát ?
                            {
                                // This branch needs both TrustFailure and Authentication failed in
                                // the message; either one alone falls through to the generic
                                // branch.
                                Funkce.ErrorLogZapisZaznam(1, "CHYBA certifikátu webu při stažení souboru s novou verzi!" + System.Environment.NewLine + e.Error.Message);
                                Funkce.ShowToast("CHYBA certifikátu webu!" + System.Environment.NewLine + e.Error.Message, false);
                                Dismiss();
                            }
                            else if (e.Error.Message.Contains("(404) Not Found")) //instalátor není k dispozici
                            {
                                Funkce.ShowToast("Chyba, instalátor není na internetu k dispozici!", false);
                                Funkce.ErrorLogZapisZaznam(1, "Chyba, instalátor není na internetu k dispozici!");

                                // Only the alert's OK button dismisses the dialog here, so the
                                // progress dialog stays open behind the alert.
                                new Android.App.AlertDialog.Builder(this.Context)
                                 .SetTitle("CHYBA STAHOVÁNÍ")
                                 .SetMessage("Instalátor není na internetu k dispozici!")
                                 .SetPositiveButton("OK", (senderAlert, args) => { Dismiss(); })
                                 .Show();
                            }
                            else //chyba v ostatních případech
                            {
                                Funkce.ErrorLogZapisZaznam(1, "CHYBA při stažení souboru s novou verzí: " + e.Error.Message);
                                Funkce.ShowToast("CHYBA při stažení souboru s novou verzí!" + System.Environment.NewLine + e.Error.Message, false);
                                Dismiss();
                            }

                        }
                        else
                        {
                            if (e.Result != null) //stáhnutí instalačního souboru probíhlo ÚSPĚŠNĚ
                            {
                                var soubor = e.Result;
                                // A successful result under 10000000 bytes is treated as if no
                                // installer were available.
                                if (soubor.Length < 10000000) //pro instalační soubor APK
                                {
                                    Funkce.ShowToast("Neexistuje soubor nové verze ke stažení...", false);
                                    new Android.App.AlertDialog.Builder(this.Context)
                                    .SetTitle("CHYBA")
                                    .SetMessage("Neexistuje soubor nové verze ke stažení!")
                                    .SetPositiveButton("OK", (senderAlert, args) => { Dismiss(); })
                                    .Show();
                                }
                                else //uložení souboru do telefonu
                                {
                                    // The write runs on a thread-pool task so the UI thread is not
                                    // blocked by writing the whole array.
                                    Task.Factory.StartNew(() =>
                                        {
                                            try
                                            {
                                                System.IO.File.WriteAllBytes(cesta_na_local_ulozit, soubor);
                                            }
                                            catch (System.Exception ex2)
                                            {
                                                Funkce.ShowToast("Chyba ukládání nové verze programu do místního uložiště!" + ex2.Message, false);
                                                Funkce.ErrorLogZapisZaznam(1, "Chyba ukládání nové verze programu do místního uložiště: " + ex2.Message);
                                                // Rethrowing faults the task, which is how the
                                                // continuation sees the failure through
                                                // task.Exception.
                                                throw;
                                            }
                                        }).ContinueWith(task => //po uložení souboru pokračuje v hlavním vlákně
                                        {
                                            try
                                            {
                                                // Success requires a task that did not fault and a
                                                // file on disk; the continuation runs on the
                                                // synchronization context captured when ContinueWith
                                                // is called in this handler.
                                                if (task.Exception == null && System.IO.File.Exists(cesta_na_local_ulozit))
                                                {
                                                    //předání cesty ke staženému instalátoru přes event
                                                    OnFragmentProgressbarHotovo(this, new OnFragmenProgressbarEventArgs("STAHOVANI_OK", cesta_na_local_ulozit));
                                                    Dismiss();
                                                }
                                                else
                                                {
                                                    Funkce.ShowToast("Chyba, instalátor se nebyl uložen do místního uložiště!", false);
                                                    Funkce.ErrorLogZapisZaznam(1, "Chyba, instalátor se nebyl uložen do místního uložiště!");
                                                    Dismiss();
                                                }
                                            }
                                            catch (System.Exception ex2)
                                            {
                                                Funkce.ShowToast("Chyba dokončení ukládání nové verze programu do místního uložiště!" + ex2.Message, false);
                                                Funkce.ErrorLogZapisZaznam(1, "Chyba dokončení ukládání nové verze programu do místního uložiště: " + ex2.Message);
                                                Dismiss();
                                            }
                                        }, TaskScheduler.FromCurrentSynchronizationContext());
                                }
                            }
                            else
                            {
                                Funkce.ShowToast("Chyba, instalátor se nepodařilo stáhnout!", false);
                                Funkce.ErrorLogZapisZaznam(1, "Chyba, instalátor se nepodařilo stáhnout!");
                                Dismiss();
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Funkce.ShowToast("Chyba při stažení nové verze programu (DownloadDataCompleted)!" + ex.Message, false);
                        Funkce.ErrorLogZapisZaznam(1, "Chyba při stažení nové verze programu (DownloadDataCompleted): " + ex.Message);
                        Dismiss();
                    }
                };

                client.DownloadDataAsync(file_url);//stáhne soubor
            }
            catch (WebException ex)
            {
                // This catch covers only WebException thrown while starting the request; errors
                // during the transfer arrive later as e.Error.
                Funkce.ShowToast("Chyba kontaktování www serveru pro stažení čísla verze programu!" + ex.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba kontaktování www serveru pro stažení čísla verze programu: " + ex.Message);
                Dismiss();
            }
        }
    }
}
