/*
 * Checks the server for a newer build of the app, asks the user whether to download it, and hands
 * the download to a progress-bar dialog fragment. NovaVerzeProgramuDetekce first deletes old APK
 * files from the Downloads folder. It then reads up to three version files one after another, each
 * request started from the previous one's completion handler: the main file, an IT test file and a
 * per-centre file. The highest version and beta pair found is passed to
 * NovaVerzeProgramuStazeniStart. On confirmation,
 * Stahni_novou_verzi_FragmentProgressbar_z_www_a_spust stops the timers and the bound service,
 * stores the URL and target path in GlobalVars, and Progressbar_dialogFragment shows
 * FragmentPogressbar to download and run the file.
 */
using System;
using System.Linq;
using System.Net;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;

namespace Spedice {
    /// <summary>
    /// //////////////////////////// HLAVNÍ AKTIVITA
    /// </summary>
    public partial class MainActivity : FragmentActivity {

        /// <summary>
        /// metody pro programovou detekci a stažení nové verze programu ze serveru
        /// </summary>
        internal void NovaVerzeProgramuDetekce(bool nedetekovat_cislo_a_stahnout) {
            // mazání starých apk ze složky stažených
            try {
                // Each run clears the fixed names s.apk to s3.apk from the public Downloads
                // folder, so leftovers from earlier downloads do not pile up.
                string cesta_bak = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "s.apk");
                if (System.IO.File.Exists(cesta_bak)) {
                    System.IO.File.Delete(cesta_bak);
                }
                string cesta_bak1 = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "s1.apk");
                if (System.IO.File.Exists(cesta_bak1)) {
                    System.IO.File.Delete(cesta_bak1);
                }
                string cesta_bak2 = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "s2.apk");
                if (System.IO.File.Exists(cesta_bak2)) {
                    System.IO.File.Delete(cesta_bak2);
                }
                string cesta_bak3 = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "s3.apk");
                if (System.IO.File.Exists(cesta_bak3)) {
                    System.IO.File.Delete(cesta_bak3);
                }
                // starší verze - 1
                string cesta_bak_1 = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "SpediceRidic" + (GlobalVars.VerzeCislo - 1).ToString() + ".apk");
                // The version-numbered files for the three versions below the current one are
                // removed. For example, with VerzeCislo 56 this deletes SpediceRidic55.apk,
                // SpediceRidic54.apk and SpediceRidic53.apk, but never the current or newer
                // builds.
                if (System.IO.File.Exists(cesta_bak_1)) {
                    System.IO.File.Delete(cesta_bak_1);
                }
                // starší verze - 2
                string cesta_bak_2 = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "SpediceRidic" + (GlobalVars.VerzeCislo - 2).ToString() + ".apk");
                if (System.IO.File.Exists(cesta_bak_2)) {
                    System.IO.File.Delete(cesta_bak_2);
                }
                // starší verze - 3
                string cesta_bak_3 = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "SpediceRidic" + (GlobalVars.VerzeCislo - 3).ToString() + ".apk");
                if (System.IO.File.Exists(cesta_bak_3)) {
                    System.IO.File.Delete(cesta_bak_3);
                }
                // starý kód služby mPOS
                string cesta_bak_4 = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "CsobMposService.apk");
                // The last deletion in the sequence removes CsobMposService.apk from Downloads.
                if (System.IO.File.Exists(cesta_bak_4)) {
                    System.IO.File.Delete(cesta_bak_4);
                }

            } catch (Exception exc) {
                // All deletions share one try block, so the first failing delete skips the
                // remaining ones. The error is only logged, and the version check below still
                // runs.
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při mazání starých verzí: " + exc.Message);
            }
            // mazání starých apk ze složky stažených - konec

            try {
                // These start at -1, but int.TryParse overwrites them with the parsed value, or
                // with 0 if the text is not an integer.
                int verze_int = -1;
                int verze_beta_int = -1;

                // vyprázdnit verzi mPosu
                GlobalVars.Csob_verze_mPos = "";

                // Appending the current tick count makes every URL unique, so proxies and caches
                // cannot return an older verze.txt.
                String wwwAdresaString = GlobalVars.WWW_adresa_VALNEVIK_domena + "/software/spedice-android-ridic/verze.txt?" + DateTime.Now.Ticks.ToString();
                WebClient client = new WebClient();
                // NoCacheNoStore also keeps the local HTTP cache from serving or storing the
                // response.
                client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore); // zakáže cache načítání souboru z www
                Uri uri = new Uri(wwwAdresaString);
                // The handler is attached before DownloadStringAsync is called at the end of the
                // try block, so the completion event cannot be missed. The IT and centre requests
                // are chained inside it.
                client.DownloadStringCompleted += delegate (object sender, DownloadStringCompletedEventArgs e) {
                    // The downloaded text is already held in e, so the client can be disposed as
                    // the first step of the handler.
                    client.Dispose();
                    // může být v tomto vlákně
                    if (e.Error != null) {// při chybném stahování
                        // Propojení na webovou adresu nebylo o změněno. Ignoruji odpověď od serveru.
                        if (e.Error.Message.Contains("Network is unreachable")
                            || e.Error.Message.Contains("NameResolutionFailure")
                            || e.Error.Message.Contains("Connection refused")
                            || e.Error.Message.Contains("Connection timed out")
                            || e.Error.Message.Contains("The operation has timed out")
                            || e.Error.Message.Contains("ReceiveFailure")
                            || e.Error.Message.Contains("Network subsystem is down")
                            || e.Error.Message.Contains("No route to host")) {// nemáš přístup k internetu
                            Funkce.ErrorLogZapisZaznam(0, "CHYBA internetu při stažení informací o nové verzi programu: " + e.Error.Message);
                            Funkce.ShowToast("Není připojení na internet. Informace o nové verzi programu nebyla stažena.", false);
                        }
                        else if (e.Error.Message.Contains("TrustFailure") && e.Error.Message.Contains("Authentication failed")) {// při chybném certifikátu webu
                            Funkce.ErrorLogZapisZaznam(1, "CHYBA certifikátu webu při stažení informací o nové verzi programu!" + System.Environment.NewLine + e.Error.Message);
                            Funkce.ShowToast("CHYBA certifikátu webu!" + System.Environment.NewLine + e.Error.Message, false);
                        }
                        else {
                            Funkce.ErrorLogZapisZaznam(1, "CHYBA při stažení informací o nové verzi programu: " + e.Error.Message);
                            Funkce.ShowToast("CHYBA při stažení informací o nové verzi programu!" + System.Environment.NewLine + e.Error.Message, false);
                        }

                        // pokud je cílový server nedostupný, tak skočí na záložní doménu
                        if (GlobalVars.WWW_adresa_VALNEVIK_domena == "https://www.primary-server.example") {
                            // On a failure against the primary domain, the domain is switched to
                            // the backup and the whole detection is run again, including the file
                            // deletion at the top.
                            GlobalVars.WWW_adresa_VALNEVIK_domena = "https://www.backup-server.example";
                            NovaVerzeProgramuDetekce(nedetekovat_cislo_a_stahnout);
                        }
                        else {
                            // On a failure against the backup domain, the domain is set back to
                            // the primary with no retry. This ends the recursion after at most one
                            // extra attempt, and the next run starts from the primary domain.
                            GlobalVars.WWW_adresa_VALNEVIK_domena = "https://www.primary-server.example";
                        }
                        Funkce.ErrorLogZapisZaznam(0, "Nedostupnost serveru, nastavena doména " + GlobalVars.WWW_adresa_VALNEVIK_domena + " při provádění funkce NovaVerzeProgramuDetekce.");
                        // Returning here means neither the IT file nor the centre file is checked
                        // after a failed main request.
                        return;
                    }
                    // zpracování stahování verze
                    try {
                        if (e != null) {
                            // The file holds "version", or "version^beta", or
                            // "version^beta^MPOS:text".
                            String vysledekString = e.Result;
                            string beta_verze_info = "-1";

                            // zpracování dodatečné verze beta
                            string[] stringSeparators = new string[] { }; // prázdná proměnná
                            // The text is split only when it contains a caret. Plain "57" leaves
                            // stringSeparators empty, so the whole text is parsed as the version
                            // and beta stays "-1".
                            if (vysledekString.Contains("^")) {
                                stringSeparators = vysledekString.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
                            }

                            // Example: "57^3^MPOS: 1.2" splits into three parts, so the version
                            // text is "57", the beta is "3", and the third part is checked for the
                            // MPOS tag. With RemoveEmptyEntries, "57^" yields a single part, so
                            // the whole "57^" is parsed and TryParse gives 0.
                            if (stringSeparators.Count() >= 2) {
                                vysledekString = stringSeparators[0];
                                beta_verze_info = stringSeparators[1];
                                // The tag test is case-insensitive because of ToUpper. Everything
                                // after the first colon, trimmed, goes to Csob_verze_mPos, so
                                // "MPOS: 1.2" stores "1.2". This field was cleared before the
                                // request, so it stays empty when no tag is present.
                                if ((stringSeparators.Count() >= 3) && stringSeparators[2].ToUpper().Contains("MPOS:")) {
                                    try {
                                        // zjištění verze služby mPOSu
                                        GlobalVars.Csob_verze_mPos = stringSeparators[2].Substring(stringSeparators[2].IndexOf(":") + 1).Trim();
                                    } catch (Exception excAlert) {
                                        Funkce.ErrorLogZapisZaznam(1, "Chyba při detekci a zpracování čísla verze mPOS na webu: " + stringSeparators[2] + System.Environment.NewLine + excAlert.Message);
                                    }
                                }
                            }

                            // A non-numeric version text gives 0 and a non-numeric beta gives 0,
                            // and neither throws. Because a newer version must exceed VerzeCislo,
                            // a 0 never starts an update.
                            int.TryParse(vysledekString.Trim(), out verze_int);
                            int.TryParse(beta_verze_info.Trim(), out verze_beta_int);
                        }
                        else {
                            verze_int = GlobalVars.VerzeCislo; // stejná verze jako programová
                        }
                    }
                    catch (Exception exc) {
                        Funkce.ShowToast("CHYBA načtení nové verze programu!" + System.Environment.NewLine + exc.Message, false);
                        // A parse problem is logged with its stack trace. The comparison below
                        // still runs with whatever values were set.
                        Funkce.ErrorLogZapisZaznam(1, "CHYBA načtení nové verze programu: " + exc.StackTrace.ToString());
                    }

                    // Example: current 56 beta 2 and server "56^3" means the versions are equal
                    // and 3 > 2, so the update is offered at once. This direct path does not
                    // consult the IT or centre files and passes false, so the forced flag does not
                    // apply here.
                    if ((verze_int > GlobalVars.VerzeCislo) || ((verze_int == GlobalVars.VerzeCislo) && (verze_beta_int > GlobalVars.BetaverzeCislo))) { // když je detekována nová nejvyšší verze nebo nová beta verze, aktualizuj
                        NovaVerzeProgramuStazeniStart(verze_int, verze_beta_int, false);
                    }
                    else {
                        // Místně specifická verze.
                        int verze_IT_int = -1;
                        // Each source keeps its own pair. A source that is not read, such as a
                        // centre with no file, stays at -1 and cannot win over a version parsed
                        // from the main file.
                        int verze_IT_beta_int = -1;
                        int verze_stredisko_int = -1;
                        int verze_stredisko_beta_int = -1;

                        // zjišťování pro IT soubor
                        {
                            // The IT test file is requested only when the main file offered
                            // nothing newer. This lambda captures verze_int and verze_beta_int, so
                            // the merge steps in the nested handlers update the main file's values
                            // in place.
                            wwwAdresaString = GlobalVars.WWW_adresa_VALNEVIK_domena + "/software/spedice-android-ridic/verze_test_IT.txt?" + DateTime.Now.Ticks.ToString();
                            WebClient client_ridic_IT = new WebClient();
                            client_ridic_IT.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore); // zakáže cache načítání souboru z www
                            uri = new Uri(wwwAdresaString);
                            // Runs after the IT download completes. The centre request is started
                            // only from inside this handler, so the three requests never overlap.
                            client_ridic_IT.DownloadStringCompleted += delegate (object sender1, DownloadStringCompletedEventArgs e1) {
                                client_ridic_IT.Dispose();
                                // může být v tomto vlákně
                                if (e1.Error != null) {// při chybném stahování
                                    // Propojení na webovou adresu nebylo o změněno. Ignoruji odpověď od serveru.
                                    if (e1.Error.Message.Contains("Network is unreachable")
                                        || e1.Error.Message.Contains("NameResolutionFailure")
                                        || e1.Error.Message.Contains("Connection refused")
                                        || e1.Error.Message.Contains("Connection timed out")
                                        || e1.Error.Message.Contains("The operation has timed out")
                                        || e1.Error.Message.Contains("ReceiveFailure")
                                        || e1.Error.Message.Contains("Network subsystem is down")
                                        || e1.Error.Message.Contains("No route to host")) {// nemáš přístup k internetu
                                        Funkce.ErrorLogZapisZaznam(0, "CHYBA internetu při stažení informací o nové verzi programu: " + e1.Error.Message);
                                        Funkce.ShowToast("Není připojení na internet. Informace o nové verzi programu nebyla stažena.", false);
                                    }
                                    else if (e1.Error.Message.Contains("TrustFailure") && e1.Error.Message.Contains("Authentication failed")) {// při chybném certifikátu webu
                                        Funkce.ErrorLogZapisZaznam(1, "CHYBA certifikátu webu při stažení informací o nové verzi programu!" + System.Environment.NewLine + e1.Error.Message);
                                        Funkce.ShowToast("CHYBA certifikátu webu!" + System.Environment.NewLine + e1.Error.Message, false);
                                    }
                                    else {
                                        Funkce.ErrorLogZapisZaznam(1, "CHYBA při stažení informací o nové verzi programu: " + e1.Error.Message);
                                        Funkce.ShowToast("CHYBA při stažení informací o nové verzi programu!" + System.Environment.NewLine + e1.Error.Message, false);
                                    }

                                    // pokud je cílový server nedostupný, tak skočí na záložní doménu
                                    if (GlobalVars.WWW_adresa_VALNEVIK_domena == "https://www.primary-server.example") {
                                        GlobalVars.WWW_adresa_VALNEVIK_domena = "https://www.backup-server.example";
                                        NovaVerzeProgramuDetekce(nedetekovat_cislo_a_stahnout);
                                    }
                                    else {
                                        GlobalVars.WWW_adresa_VALNEVIK_domena = "https://www.primary-server.example";
                                    }
                                    Funkce.ErrorLogZapisZaznam(0, "Nedostupnost serveru, nastavena doména " + GlobalVars.WWW_adresa_VALNEVIK_domena + " při provádění funkce NovaVerzeProgramuDetekce.");
                                    return;
                                }
                                // zpracování stahování verze
                                try {
                                    // The IT file uses the same version^beta^MPOS format. A tag
                                    // found here overwrites any MPOS value taken from the main
                                    // file.
                                    if (e1 != null) {
                                        String vysledekString = e1.Result;
                                        string beta_verze_info = "-1";

                                        // zpracování dodatečné verze beta
                                        string[] stringSeparators = new string[] { }; // prázdná proměnná
                                        if (vysledekString.Contains("^")) {
                                            stringSeparators = vysledekString.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
                                        }

                                        if (stringSeparators.Count() >= 2) {
                                            vysledekString = stringSeparators[0];
                                            beta_verze_info = stringSeparators[1];
                                            if ((stringSeparators.Count() >= 3) && stringSeparators[2].ToUpper().Contains("MPOS:")) {
                                                try {
                                                    // zjištění verze služby mPOSu
                                                    GlobalVars.Csob_verze_mPos = stringSeparators[2].Substring(stringSeparators[2].IndexOf(":") + 1).Trim();
                                                } catch (Exception excAlert) {
                                                    Funkce.ErrorLogZapisZaznam(1, "Chyba při detekci a zpracování čísla verze mPOS na webu: " + stringSeparators[2] + System.Environment.NewLine + excAlert.Message);
                                                }
                                            }
                                        }

                                        int.TryParse(vysledekString.Trim(), out verze_IT_int);
                                        int.TryParse(beta_verze_info.Trim(), out verze_IT_beta_int);
                                    }
                                }
                                catch (Exception exc) {
                                    Funkce.ShowToast("CHYBA načtení nové verze programu!" + System.Environment.NewLine + exc.Message, false);
                                    Funkce.ErrorLogZapisZaznam(1, "CHYBA načtení nové verze programu: " + exc.StackTrace.ToString());
                                }

                                // zjišťování pro střediskový soubor
                                {
                                    // The centre code from Stredisko_velralor is put into the file
                                    // name. For example, code "CB" requests verzeCB.txt.
                                    wwwAdresaString = GlobalVars.WWW_adresa_VALNEVIK_domena + "/software/spedice-android-ridic/verze" + GlobalVars.Stredisko_velralor + ".txt?" + DateTime.Now.Ticks.ToString();
                                    WebClient client_ridic_stredisko = new WebClient();
                                    client_ridic_stredisko.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore); // zakáže cache načítání souboru z www
                                    uri = new Uri(wwwAdresaString);
                                    client_ridic_stredisko.DownloadStringCompleted += delegate (object sender2, DownloadStringCompletedEventArgs e2) {
                                        // Runs after the centre download completes. It merges all
                                        // three sources and makes the final decision.
                                        client_ridic_stredisko.Dispose();
                                        // může být v tomto vlákně
                                        // středisko nemusí mít vlastní soubor verze
                                        bool stredisko_soubor_nenalezen = ((e2.Error as WebException)?.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound;
                                        // An HTTP 404 means the centre has no own version file. It
                                        // is not treated as an error, causes no domain switch, and
                                        // is skipped by the parse step below, so the centre values
                                        // stay -1.
                                        if (e2.Error != null && !stredisko_soubor_nenalezen) {// při chybném stahování
                                            // Propojení na webovou adresu nebylo o změněno. Ignoruji odpověď od serveru.
                                            if (e2.Error.Message.Contains("Network is unreachable")
                                                || e2.Error.Message.Contains("NameResolutionFailure")
                                                || e2.Error.Message.Contains("Connection refused")
                                                || e2.Error.Message.Contains("Connection timed out")
                                                || e2.Error.Message.Contains("The operation has timed out")
                                                || e2.Error.Message.Contains("ReceiveFailure")
                                                || e2.Error.Message.Contains("Network subsystem is down")
                                                || e2.Error.Message.Contains("No route to host")) {// nemáš přístup k internetu
                                                Funkce.ErrorLogZapisZaznam(0, "CHYBA internetu při stažení informací o nové verzi programu: " + e2.Error.Message);
                                                Funkce.ShowToast("Není připojení na internet. Informace o nové verzi programu nebyla stažena.", false);
                                            }
                                            else if (e2.Error.Message.Contains("TrustFailure") && e2.Error.Message.Contains("Authentication failed")) {// při chybném certifikátu webu
                                                Funkce.ErrorLogZapisZaznam(1, "CHYBA certifikátu webu při stažení informací o nové verzi programu!" + System.Environment.NewLine + e2.Error.Message);
                                                Funkce.ShowToast("CHYBA certifikátu webu!" + System.Environment.NewLine + e2.Error.Message, false);
                                            }
                                            else {
                                                Funkce.ErrorLogZapisZaznam(1, "CHYBA při stažení informací o nové verzi programu: " + e2.Error.Message);
                                                Funkce.ShowToast("CHYBA při stažení informací o nové verzi programu!" + System.Environment.NewLine + e2.Error.Message, false);
                                            }

                                            // pokud je cílový server nedostupný, tak skočí na záložní doménu
                                            if (GlobalVars.WWW_adresa_VALNEVIK_domena == "https://www.primary-server.example") {
                                                GlobalVars.WWW_adresa_VALNEVIK_domena = "https://www.backup-server.example";
                                                NovaVerzeProgramuDetekce(nedetekovat_cislo_a_stahnout);
                                            }
                                            else {
                                                GlobalVars.WWW_adresa_VALNEVIK_domena = "https://www.primary-server.example";
                                            }
                                            Funkce.ErrorLogZapisZaznam(0, "Nedostupnost serveru, nastavena doména " + GlobalVars.WWW_adresa_VALNEVIK_domena + " při provádění funkce NovaVerzeProgramuDetekce.");
                                            return;
                                        }
                                        // zpracování stahování verze
                                        try {
                                            // Parsing happens only on success, because reading
                                            // Result on a failed download would throw.
                                            if (e2.Error == null) {
                                                String vysledekString = e2.Result;
                                                string beta_verze_info = "-1";

                                                // zpracování dodatečné verze beta
                                                string[] stringSeparators = new string[] { }; // prázdná proměnná
                                                if (vysledekString.Contains("^")) {
                                                    stringSeparators = vysledekString.Split(new char[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
                                                }

                                                if (stringSeparators.Count() >= 2) {
                                                    vysledekString = stringSeparators[0];
                                                    beta_verze_info = stringSeparators[1];
                                                    if ((stringSeparators.Count() >= 3) && stringSeparators[2].ToUpper().Contains("MPOS:")) {
                                                        try {
                                                            // zjištění verze služby mPOSu
                                                            GlobalVars.Csob_verze_mPos = stringSeparators[2].Substring(stringSeparators[2].IndexOf(":") + 1).Trim();
                                                        } catch (Exception excAlert) {
                                                            Funkce.ErrorLogZapisZaznam(1, "Chyba při detekci a zpracování čísla verze mPOS na webu: " + stringSeparators[2] + System.Environment.NewLine + excAlert.Message);
                                                        }
                                                    }
                                                }

                                                // A third caret part with MPOS overwrites
                                                // Csob_verze_mPos again, so the last file read that
                                                // has a tag sets the final value.
                                                int.TryParse(vysledekString.Trim(), out verze_stredisko_int);
                                                int.TryParse(beta_verze_info.Trim(), out verze_stredisko_beta_int);
                                            }
                                        }
                                        catch (Exception exc) {
                                            Funkce.ShowToast("CHYBA načtení nové verze programu!" + System.Environment.NewLine + exc.Message, false);
                                            Funkce.ErrorLogZapisZaznam(1, "CHYBA načtení nové verze programu: " + exc.StackTrace.ToString());
                                        }

                                        // verze pro středisko
                                        if (verze_stredisko_int > verze_int) {
                                            // A higher centre version replaces both numbers. On an
                                            // equal version, only a higher centre beta is taken.
                                            // Example: main 56^1 and centre 58^0 give 58 and 0.
                                            verze_int = verze_stredisko_int;
                                            verze_beta_int = verze_stredisko_beta_int;
                                        }
                                        else {
                                            if ((verze_stredisko_int == verze_int) && (verze_stredisko_beta_int > verze_beta_int)) {
                                                verze_beta_int = verze_stredisko_beta_int;
                                            }
                                        }

                                        // zjištění, jestli stahovat do zařízení i z IT verze
                                        if ((GlobalVars.Stredisko_velralor == "CB" &&
                                            (GlobalVars.UsernameRidic == "IT_ADMIN1" ||
                                            GlobalVars.UsernameRidic == "IT_ADMIN2" ||
                                            GlobalVars.UsernameRidic == "IT_ADMIN3" ||
                                            GlobalVars.UsernameRidic == "IT_ADMIN4"))
                                            || Funkce.Shared_preferences_bool_nacist("stahovat_betaverze", false, Android.App.Application.Context)) {// stáhnout ještě i z IT verze
                                            // IT builds are merged only for the CB centre with one
                                            // of the listed IT usernames, or when the
                                            // stahovat_betaverze preference is on. The rule is the
                                            // same as for the centre: a higher version wins, and
                                            // on a tie the higher beta wins.
                                            if (verze_IT_int > verze_int) {
                                                verze_int = verze_IT_int;
                                                verze_beta_int = verze_IT_beta_int;
                                            }
                                            else {
                                                if ((verze_IT_int == verze_int) && (verze_IT_beta_int > verze_beta_int)) {
                                                    verze_beta_int = verze_IT_beta_int;
                                                }
                                            }
                                        }

                                        // kandidát pro stažení
                                        if (((verze_int > GlobalVars.VerzeCislo) || ((verze_int == GlobalVars.VerzeCislo) && (verze_beta_int > GlobalVars.BetaverzeCislo))) || nedetekovat_cislo_a_stahnout) { // když je detekována nová nejvyšší verze nebo nová beta verze, aktualizuj
                                            // With a forced download, a server version below the
                                            // installed one is raised to VerzeCislo. For example,
                                            // with 56 installed and 55 on the server, the dialog
                                            // offers 56 and the beta read from the server.
                                            if (verze_int < GlobalVars.VerzeCislo) { // když je chtěně vynuceno stažnení a je nižší číslo než z webu, tak nastaví větší verzi, aby se verze stáhla
                                                verze_int = GlobalVars.VerzeCislo;
                                            }
                                            // The forced flag is passed on so the dialog wording
                                            // says the download will happen rather than asking.
                                            NovaVerzeProgramuStazeniStart(verze_int, verze_beta_int, nedetekovat_cislo_a_stahnout);
                                        }
                                        else {
                                            // CsobMPosService_JeNainstalovan runs only when all
                                            // three files have been read and nothing is offered.
                                            // The direct update path at the first comparison does
                                            // not call it.
                                            CsobMPosService_JeNainstalovan();
                                        }
                                    };

                                    // The centre request starts only after its handler is
                                    // attached. Any error arrives in e2.Error, not as an exception
                                    // here.
                                    client_ridic_stredisko.DownloadStringAsync(uri); // asynchronní operace
                                }
                            };

                            // The IT request starts the same way, and it reaches this line only
                            // when the main file showed nothing newer.
                            client_ridic_IT.DownloadStringAsync(uri); // asynchronní operace
                        }
                    }
                };

                // DownloadStringAsync returns immediately. Network failures are reported later
                // through e.Error, so the WebException catch below only sees errors raised while
                // the request is being started.
                client.DownloadStringAsync(uri); // asynchronní operace
            } catch (WebException exc) {
                Funkce.ShowToast("Chyba kontaktování www serveru pro stažení čísla verze programu!" + exc.Message, false);
                Funkce.ErrorLogZapisZaznam(1, "Chyba kontaktování www serveru pro stažení čísla verze programu: " + exc.Message);
            }
        }


        /// <summary>
        /// dotaz, jestli stahovat a aktualizovat uživatelem
        /// </summary>
        internal void NovaVerzeProgramuStazeniStart(int verzeInt, int verze_beta_int, bool vynutit_stazeni_verze) {
            // The message depends on whether the download was forced and how the offered pair
            // compares with the installed one: the same version and beta, the same version with a
            // higher beta, or otherwise a new version.
            try {
                string dialog_title_string = "AKTUALIZACE PROGRAMU";
                string dialog_messege_string = "Byla detekována nová verze programu č. " + verzeInt.ToString() + " ke stažení a aktualizaci...";
                if (vynutit_stazeni_verze) {// stažení vynuceno uživatelem
                    // Example of the forced case: installed 56 beta 2 and offered 56 beta 2 give
                    // the "same version will be updated" text.
                    if ((verzeInt == GlobalVars.VerzeCislo) && (verze_beta_int == GlobalVars.BetaverzeCislo)) {
                        dialog_messege_string = "Bude aktualizována stejná verze číslo '" + verzeInt.ToString() + "' beta '" + verze_beta_int.ToString() + "'";
                    }
                    else if ((verzeInt == GlobalVars.VerzeCislo) && (verze_beta_int > GlobalVars.BetaverzeCislo)) {
                        dialog_messege_string = "Bude stažena nová BETA verze číslo '" + verzeInt.ToString() + "' beta '" + verze_beta_int.ToString() + "'";
                    }
                    else {
                        dialog_messege_string = "Bude stažena nová verze číslo '" + verzeInt.ToString() + "' beta '" + verze_beta_int.ToString() + "'";
                    }
                }
                else { // aktualizace není vynucena uživatelem, ale programem
                    // In the unforced case each message is phrased as a question, since the user
                    // chooses through the dialog buttons below.
                    if ((verzeInt == GlobalVars.VerzeCislo) && (verze_beta_int == GlobalVars.BetaverzeCislo)) {
                        dialog_messege_string = "Chcete stáhnout aktualizaci stejné verze programu č. " + verzeInt.ToString() + "' beta '" + verze_beta_int.ToString() + "'?";
                    }
                    else if ((verzeInt == GlobalVars.VerzeCislo) && (verze_beta_int > GlobalVars.BetaverzeCislo)) {
                        dialog_messege_string = "Byla detekována nová BETA verze programu." + System.Environment.NewLine + "Chcete stáhnout novou BETA verzi číslo '" + verzeInt.ToString() + "' beta '" + verze_beta_int.ToString() + "'?";
                    }
                    else {
                        dialog_messege_string = "Byla detekována nová verze programu." + System.Environment.NewLine + "Chcete stáhnout novou verzi číslo '" + verzeInt.ToString() + "' beta '" + verze_beta_int.ToString() + "'?";
                    }
                }

                // For the listed IT usernames a greeting line is put before the chosen message.
                if (GlobalVars.UsernameRidic == "IT_ADMIN1" || GlobalVars.UsernameRidic == "IT_ADMIN2" || GlobalVars.UsernameRidic == "IT_ADMIN3" || GlobalVars.UsernameRidic == "IT_ADMIN4") {
                    dialog_messege_string = "HELLO IT! :-)" + System.Environment.NewLine + dialog_messege_string;
                }

                // Without Wi-Fi, the title is replaced and a mobile-data warning is put before the
                // message. The download is still allowed.
                if (!IsWifiConnected()) {// wifi není zapnuta
                    dialog_title_string = "CHYBÍ WIFI K AKTUALIZACI!";
                    dialog_messege_string = "Zařízení není připojeno k WiFi! Aktualizací bude čerpáno velké množství dat, zvažte stažení aktualizace!" + System.Environment.NewLine + System.Environment.NewLine + dialog_messege_string;
                }

                // Only the positive button starts a download. The negative button has an empty
                // handler, so cancelling just closes the dialog and changes no state.
                new AlertDialog.Builder(this).SetTitle(dialog_title_string).SetMessage(dialog_messege_string).SetPositiveButton("STÁHNOUT", (senderAlert, args) => {
                    // The tick count query makes the APK URL unique, as with the version files.
                    String stahovaciAdresa_www_valnevik = GlobalVars.WWW_adresa_VALNEVIK_domena + "/software/spedice-android-ridic/SpediceRidic" + verzeInt.ToString() + ".apk?" + DateTime.Now.Ticks.ToString();
                    // The APK is saved under its version-numbered name in Downloads. Once the
                    // installed version moves ahead by one to three, the next detection run
                    // deletes this file.
                    string cilove_umisteni = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, Android.OS.Environment.DirectoryDownloads, "SpediceRidic" + verzeInt.ToString() + ".apk");
                    Stahni_novou_verzi_FragmentProgressbar_z_www_a_spust(stahovaciAdresa_www_valnevik, cilove_umisteni);
                }).SetNegativeButton("ZRUŠIT", (senderAlert, args) => {
                }).Show();
            }
            catch (Exception e) {
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při aktualizaci programu: " + e.Message);
                Funkce.ShowToast("CHYBA při aktualizaci programu!" + System.Environment.NewLine + e.Message, false);
            }
        }


        /// <summary>
        /// metoda pro stažení a aktualizaci programu v pozadí s oknem a progressbarem
        /// </summary>
        internal void Stahni_novou_verzi_FragmentProgressbar_z_www_a_spust(string cesta_na_www, string cesta_na_local_ulozit) {
            // Empty URL or path returns with a toast before anything is stopped, so timers and the
            // service stay running.
            try {
                if (cesta_na_www == "") {
                    Funkce.ShowToast("Internetová adresa suboru je prázdná!", false);
                    return;
                }
                if (cesta_na_local_ulozit == "") {
                    Funkce.ShowToast("Cesta pro uložení souboru do místního úložeiště je prázdná!", false);
                    return;
                }
                try {
                    // Before the download, all MainActivity timers are stopped and
                    // stahovani_nove_verze is set. If the service is bound, it gets the same flag
                    // and is told to shut down its work, and then it is unbound.
                    Funkce.TimeryMainActivity_StopAll();
                    stahovani_nove_verze = true;
                    if (sluzbaKontrolaSpedice_isBound && sluzbaKontrolaSpediceBinder != null) {
                        sluzbaKontrolaSpediceBinder.Service.Stahovani_nove_verze = true;
                        sluzbaKontrolaSpediceBinder.Service.UkonceniSluzebSluzby_PredKill();
                    }
                    KonecOdpojeniSluzby();
                }
                catch (WebException exc) {
                    // Only a WebException is caught here. Other exceptions go to the outer catch,
                    // which skips the dialog.
                    Funkce.ShowToast("Chyba vypnutí služby pro stahování nové verze programu!" + exc.Message, false);
                    Funkce.ErrorLogZapisZaznam(1, "Chyba vypnutí služby pro stahování nové verze programu: " + exc.Message);
                }
                try {
                    // The wakelock timer is turned back on after the global stop, so the screen is
                    // kept awake while the download runs.
                    GlobalVars.TimerWakelockMainActivity.Enabled = true;
                    // The URL and target path reach the fragment through these GlobalVars fields,
                    // so they must be set before Progressbar_dialogFragment creates it.
                    GlobalVars.FragmentPogressbar_vstup1 = cesta_na_www;
                    GlobalVars.FragmentPogressbar_vstup2 = cesta_na_local_ulozit;
                    Progressbar_dialogFragment();
                }
                catch (WebException exc) {
                    Funkce.ShowToast("Chyba spuštění dialogu pro stahování nové verze programu!" + exc.Message, false);
                    Funkce.ErrorLogZapisZaznam(1, "Chyba spuštění dialogu pro stahování nové verze programu: " + exc.Message);

                    // If the dialog cannot be started, the service is bound again and the timers
                    // restarted, which undoes the shutdown done above.
                    SluzbaStartBind();
                    Funkce.TimeryMainActivity_StartAll();
                }
            }
            catch (Exception e) {
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při spouštění dialogu stahování nové verze programu: " + e.Message);
                Funkce.ShowToast("CHYBA při spouštění dialogu stahování nové verze programu!" + System.Environment.NewLine + e.Message, false);
            }
        }


        /// <summary>
        /// fragment dialog spuštění metody a Progressbar zobrazení
        /// </summary>
        internal void Progressbar_dialogFragment() {
            try {
                // The fragment is shown through the support fragment manager with its own
                // transaction, under a tag that names the download.
                var trans = SupportFragmentManager.BeginTransaction();
                var frag = new FragmentPogressbar();
                frag.Show(trans, "Stahování nové verze programu");
                // The completion event is wired to FragmentDialog_Proressbar_Hotovo, which
                // receives the fragment's result when the download ends.
                frag.OnFragmentProgressbarHotovo += FragmentDialog_Proressbar_Hotovo;
            }
            catch (Exception e) {
                // A failure here is only logged and shown as a toast. The timers and service
                // stopped by the caller are not restarted in this method.
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při spouštění fragment dialogu stahování nové verze programu: " + e.Message);
                Funkce.ShowToast("CHYBA při spouštění fragment dialogu stahování nové verze programu!" + System.Environment.NewLine + e.Message, false);
            }
        }
    }
}
