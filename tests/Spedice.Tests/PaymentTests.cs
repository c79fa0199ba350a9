/*
 * Drives the app's card payment flow through screen commands and checks the results on the phone's
 * database and on the server's record. Each test begins with Pay or Ready, and both call
 * ClosePayment first, so a payment screen left open by an earlier test is closed the app's own
 * way. After Pay has seen the amount waiting, the test supplies the terminal's answer through
 * Mpos.Finish and then polls the app's reaction with app.Until. Receipts on the server are found
 * by polling its state with the generic Until. Unsent ones are counted in the phone's receipt
 * table.
 */
using System.Reflection;
using System.Text.Json.Nodes;
using Android.StandIn;
using Xunit;
using static Spedice.Tests.AppFixture;

namespace Spedice.Tests
{
    /// <summary>Card payment through the mPOS terminal service: payment with signature check and receipt,
    /// declined card, recovery of a payment left unfinished, receipts list, receipt upload, daily closing, missing
    /// mPOS app. NOVAK's list CB/D/month/9 holds the shipments 4100190001-5 with cash on delivery, one a test.</summary>
    [Collection("app")]
    public class PaymentTests : IDisposable
    {
        readonly AppFixture app;
        public PaymentTests(AppFixture app) { this.app = app; }

        /// <summary>Whatever a test left: the mPOS app installed, the terminal on, the payment screen closed.</summary>
        public void Dispose()
        {
            // The terminal app goes back into the installed list under its lock, because the
            // missing-app test removes it and the list is also read by the phone side.
            lock (Phone.InstalledApps) Phone.InstalledApps[Mpos.Package] = Mpos.Version;
            Mpos.TerminalConnected = true;
            // Runs after the terminal is reconnected, because ClosePayment may have to tap the
            // connect button and wait for the terminal.
            ClosePayment();
        }

        [Fact]
        public void ApprovedCardWithSignatureGivesReceiptAndDeliversTheShipmentPaidByCard()
        {
            // Pay returns only once the amount waits on the terminal, so Finish has a payment to
            // answer; the assertion checks that one was waiting.
            Pay("4100190001");
            Assert.True(Mpos.Finish("SIGNATURE"));                              // the customer signs the slip
            // A signed slip raises the signature check, and confirming it is what brings up the
            // result screen with the receipt button.
            app.Until(s => s.Contains("[dialog \"OVĚŘENÍ PODPISU\"]"));
            app.Do("press ANO souhlasí");
            string s = app.Until(s => s.Contains("button_poslat_csob_send_record_and_addUctenka"));
            Assert.Contains("Stav platby: ZAPLACENO", s);
            Assert.Contains("editText_platebni_terminal_email: EditText \"+420 603 190 001\"", s);   // the phone field (named …_email)
            // The customer's address goes into the other field, and the server's receipt must
            // later carry it in its email value.
            app.Do("type editText_platebni_terminal_telefon_email sladka@beze.example");
            app.Do("tap button_poslat_csob_send_record_and_addUctenka");
            app.Until(s => s.Contains("[dialog \"UHRAZENO\"]"));
            app.Do("press OK");
            // After UHRAZENO the app is back on the list and asks to record the delivery; both the
            // title and the action name must show.
            s = app.Until(s => s.Contains("[dialog \"Nastavit a uložit akci?\"]") && s.Contains("Dodání zásilky"));
            Assert.StartsWith("== MainActivity", s);
            app.Do("press Potvrdit");
            // Delivered rows are hidden unless this menu item is checked, so it is switched on
            // only when it is off; the later choose switches it back.
            if (!app.Do("menu").Contains("\"Zobrazit i doručené zásilky\" [checked]")) app.Do("choose menu_zasilky_zobrazit_vsechny_i_prazdne");
            app.Until(s => s.Contains("CB 4100190001 CB\" imageViewCSOB"));         // the delivered row's card-paid mark
            app.Do("choose menu_zasilky_zobrazit_vsechny_i_prazdne");
            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");                 // "Odeslat data"
            // The upload runs from the service after "Odeslat data", so the receipt is polled for
            // up to 90 s.
            var r = Receipt("4100190001", 90);
            Assert.Equal("sladka@beze.example", r["email"]?.ToString());
            Assert.Equal("80012345", r["terminal_id"]?.ToString());
            Assert.Contains("VS: 4100190001", r["text_uctenka"]?.ToString());
        }

        [Fact]
        public void DeclinedCardShowsTheAppsMessageAndTheShipmentStaysOpen()
        {
            Pay("4100190002");
            Assert.True(Mpos.Finish("DECLINED"));
            string s = app.Until(s => s.Contains("ODMÍTNUTO"));
            Assert.Contains("button_zaplatit: Button \"ODMÍTNUTO, nová platba?\"", s);
            // A declined payment must close without the delivery question that an approved one
            // raises, and the row gets no card mark.
            s = ClosePayment();
            Assert.DoesNotContain("Nastavit a uložit akci?", s);
            Assert.DoesNotContain("CB 4100190002 CB\" imageViewCSOB", s);
            app.Do($"longrow listViewZasilky {app.Row("4100190002")}");
            Assert.Contains("popup_Zalsazky_Grid_zaplatit", app.Do("screen"));      // still to be paid
            app.Reset();
        }

        [Fact]
        public void PaymentLeftUnfinishedIsRecoveredAtTheNextOpening()
        {
            Pay("4100190003");
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());       // the app dies while the card is on the terminal
            Assert.True(Mpos.Finish("APPROVED"));                              // and the customer pays: the app hears nothing
            // In this process the app's statics outlive the kill. NewProcess sets the two payment
            // flags back to the values a fresh start would have.
            NewProcess();
            Device.Phone2User.Start();
            Ready();
            app.Do($"longrow listViewZasilky {app.Row("4100190003")}");
            app.Do("popup popup_Zalsazky_Grid_zaplatit");
            // On reopening, the screen may show the recovered result at once, or a ready,
            // connected terminal with a plain Zaplatit button. The wait accepts either; && binds
            // tighter than ||.
            string s = app.Until(s => s.Contains("SCHVÁLENO") || s.Contains("button_zaplatit: Button \"Zaplatit\"\n") && s.Contains("PŘIPRAVEN") && s.Contains("PŘIPOJENO"));
            if (!s.Contains("SCHVÁLENO"))
            {
                app.Do("tap button_zaplatit");                                   // the driver starts the payment again
                s = app.Until(s => s.Contains("SCHVÁLENO"));
            }
            // Has is used here so that a failure prints the whole screen.
            Has(s, "textView_stav_posledni_transkace: TextView \"č. ");
            Has(s, "'SCHVÁLENO'");
            ClosePayment();
            // Popup returns the row's menu. A missing pay item means the shipment is now recorded
            // as paid by card.
            Assert.DoesNotContain("popup_Zalsazky_Grid_zaplatit", Popup("4100190003"));   // paid by card now
        }

        [Fact]
        public void ReceiptsSurviveARestartAndAreViewedResentAndDeletedInTheList()
        {
            Pay("4100190004");
            Assert.True(Mpos.Finish("APPROVED"));
            app.Until(s => s.Contains("button_poslat_csob_send_record"));
            app.Do("tap button_poslat_csob_send_record");
            app.Until(s => s.Contains("[dialog \"UHRAZENO\"]"));
            app.Do("press OK");
            app.Until(s => s.Contains("[dialog \"Nastavit a uložit akci?\"]"));
            app.Do("press Potvrdit");
            // Quitting and starting a fresh process shows that the receipts are read back from the
            // database, not from memory.
            app.Quit();
            NewProcess();
            Device.Phone2User.Start();
            Ready();
            string s = app.Do("choose menu_intent_tisk_uctenky_fine_paye");
            Assert.StartsWith("== CSOB_uctenkySeznam", s);
            var rows = s.Split('\n').Where(l => l.Contains("\"4100190004\"")).ToList();
            Assert.Equal(2, rows.Count);                                          // merchant's and customer's copy
            Assert.Contains(rows, l => l.Contains("\"MERCHANT\""));
            // Index gives the list position of the customer's copy, so the next commands act on
            // that row.
            int customer = Index(rows.Single(l => l.Contains("\"CUSTOMER\"")));
            Assert.Contains("VS: 4100190004", app.Do($"row listView_UctenkySeznam {customer}"));
            app.Do($"longrow listView_UctenkySeznam {customer}");
            app.Do("popup action_uctenkaSeznamodeslat");
            string resent = app.Do("press ANO");
            Assert.Contains("byla označena pro opětovné odeslání", resent);
            Assert.DoesNotContain("CHYBA", resent);                                  // opened from the main menu: no payment screen's timer
            // The row count in the list header, read before one receipt is deleted; the delete
            // must leave exactly one fewer.
            int before = Count(app.Do("screen"));
            app.Do($"longrow listView_UctenkySeznam {customer}");
            app.Do("popup action_uctenkaSeznamsmazat");
            Assert.Equal(before - 1, Count(app.Do("press ANO")));
            // Any row's long press offers the delete-all item, so row 0 is used.
            app.Do("longrow listView_UctenkySeznam 0");
            app.Do("popup action_uctenkaSeznamsmazatvse");
            Assert.Contains("listView_UctenkySeznam: ListView [0 rows]", app.Do("press ANO"));
            app.Reset();
        }

        [Fact]
        public void ReceiptNotSentWhileTheServerIsDownIsSentLaterByTheAppsTimer()
        {
            Pay("4100190005");
            Assert.True(Mpos.Finish("APPROVED"));
            app.Until(s => s.Contains("button_poslat_csob_send_record_and_addUctenka"));
            // The server stops only after the result screen is up, so the payment itself goes
            // through and only the receipt upload fails.
            app.StopServer();
            try
            {
                app.Do("tap button_poslat_csob_send_record_and_addUctenka");
                app.Until(s => s.Contains("[dialog \"UHRAZENO\"]"));
                Thread.Sleep(2000);                                              // the immediate upload fails
                app.Do("press OK");
                app.Until(s => s.Contains("[dialog \"Nastavit a uložit akci?\"]"));
                app.Do("press Potvrdit");
                Assert.NotEqual(0, Unsent(4100190005));                          // kept on the phone as not sent
            }
            finally
            {
                // In finally so the server comes back even when an assertion above fails, since
                // the other tests need it.
                app.StartServer();
            }
            app.Reset();
            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");                 // "Odeslat data": the service's timer runs now
            // Polls up to 90 s until no row for the shipment is left with OdeslanoWWW false.
            Wait(() => Unsent(4100190005) == 0, 90);
            // The amount arrives as the string "1780", and the comparison is textual.
            Assert.Equal("1780", Receipt("4100190005", 90)?["castka_kc"]?.ToString());
        }

        [Fact]
        public void DailyClosingFromTheToolbarRunsOnTheTerminalAndShowsItsResult()
        {
            Ready();
            app.Do("choose menu_intent_tisk_uctenky_startje");
            // The closing form either asks its question at once or shows a ready, connected
            // terminal with the closing button; only in the second case is the button tapped to
            // raise the question.
            if (!app.Until(s => s.Contains("[dialog \"Uzávěrka ČSOB terminálu\"]") || s.Contains("button_zaplatit: Button \"Provést uzávěrku\"\n") && s.Contains("PŘIPRAVEN") && s.Contains("PŘIPOJENO")).Contains("Uzávěrka ČSOB terminálu"))
            {
                app.Do("tap button_zaplatit");
            }
            app.Do("press ANO PROVÉST UZÁVĚRKU");
            // Two button labels are accepted for a finished closing, together with the result
            // text.
            string s = app.Until(s => s.Contains("VÝSLEDEK UZÁVĚRKY") && System.Text.RegularExpressions.Regex.IsMatch(s, "button_zaplatit: Button \"Uzávěrka (ukončena|dokončena - zavřít)\""));
            Has(s, "Číslo uzávěrky:");
            // HOTOVO may already be up; otherwise tapping the button brings it.
            if (!s.Contains("[dialog \"HOTOVO\"]")) app.Do("tap button_zaplatit");
            app.Do("press OK");                                                     // "HOTOVO": the form closes
            Assert.StartsWith("== MainActivity", app.Until(s => s.StartsWith("== MainActivity")));
            app.Do("choose menu_sluzba_kontrola_spedice_zrychlit");
            // The closing's record on the server is the last receipt with typ_transakce "3",
            // polled for up to 90 s.
            var closing = Until(() => Receipts().LastOrDefault(r => r["typ_transakce"]?.ToString() == "3"), 90);
            Assert.Equal(DateTime.Now.Year.ToString(), closing?["rok"]?.ToString());   // the year and branch extras arrived
            Assert.Equal("12", closing?["pobocka_cislo"]?.ToString());
        }

        [Fact]
        public void MissingMposAppIsOfferedForDownloadAndInstalledThroughTheInstaller()
        {
            lock (Phone.InstalledApps) Phone.InstalledApps.Remove(Mpos.Package);     // installed again by Dispose
            Ready();
            app.Do($"longrow listViewZasilky {app.Row("4100190002")}");
            app.Do("popup popup_Zalsazky_Grid_zaplatit");
            app.Until(s => s.Contains("[dialog \"CHYBĚJÍCÍ APLIKACE\"]"));
            int opened;
            // The count of opened links is taken under the lock before OK, so only links opened
            // afterwards are searched for the installer.
            lock (Phone.Opened) opened = Phone.Opened.Count;
            app.Do("press OK");
            // Returns the first installer entry, or null once 30 s have passed; the assertion
            // below then reports the failure.
            Until(() => { lock (Phone.Opened) return Phone.Opened.Skip(opened).FirstOrDefault(o => o.StartsWith("installer:")); }, 30);
            lock (Phone.Opened) Assert.Contains(Phone.Opened.Skip(opened), o => o.StartsWith("installer:") && o.Contains("Download/CsobMposService.apk (1500000 bytes)"));
            Assert.False(app.Do("install").StartsWith("!"));                                // the user confirms the APK
            // GetValueOrDefault gives null when the package is missing, so the comparison fails
            // unless the install put the version back.
            lock (Phone.InstalledApps) Assert.Equal(Mpos.Version, Phone.InstalledApps.GetValueOrDefault(Mpos.Package));
        }

        // ---------------------------------------------------------------- helpers

        /// <summary>NOVAK logged in with list D/month/9 shown, no filter.</summary>
        void Ready()
        {
            // An open payment screen would cover the list, so it is closed before logging in with
            // list 9.
            ClosePayment();
            app.LoggedInWithList(9);
        }

        /// <summary>Opens the payment of a shipment from its popup; returns once the amount waits on the terminal.</summary>
        void Pay(string shipment)
        {
            Ready();
            app.Do($"longrow listViewZasilky {app.Row(shipment)}");
            app.Do("popup popup_Zalsazky_Grid_zaplatit");
            // Same two-way wait as on reopening: either the payment started on its own, or the
            // button must be tapped.
            if (!app.Until(s => s.Contains("[mPOS terminal] payment") || s.Contains("button_zaplatit: Button \"Zaplatit\"\n") && s.Contains("PŘIPRAVEN") && s.Contains("PŘIPOJENO")).Contains("[mPOS terminal]"))
            {
                app.Do("tap button_zaplatit");                                       // no automatic start: the terminal was ready before
            }
            // The payment is ready only when the terminal shows it with this shipment's VS and the
            // app shows PLATBA NA TERMINÁLU.
            app.Until(s => s.Contains("[mPOS terminal] payment") && s.Contains("VS " + shipment) && s.Contains("PLATBA NA TERMINÁLU"));
        }

        /// <summary>Closes an open payment screen the app's way (ZAVŘÍT, confirm); returns the screen after.</summary>
        string ClosePayment()
        {
            // Up to four rounds, each dealing with one state of the payment screen. The loop ends
            // as soon as the current activity is no longer the payment screen.
            for (int i = 0; i < 4 && Phone.CurrentActivity is CSOBActivity; i++)
            {
                if (Phone.Invoke(() => Phone.VisibleDialogs.Any(d => d.Title == "Chyba spuštení aktivity ČSOB!")))
                {
                    app.Do("press OK");                                               // a screen opened with no payment closes itself
                }
                else
                {
                    if (Mpos.Finish("CANCELLED")) app.Until(s => s.Contains("ZRUŠENO"), fail: false);    // a card still waited: the customer cancels it
                    // Any dialog still shown is dismissed, so the screen's own buttons can be
                    // tapped.
                    Phone.Invoke(() => Phone.VisibleDialogs.ForEach(d => d.Dismiss()));
                    string s = app.Do("screen");
                    // The closing button means the screen is in closing mode, which has its own
                    // way out through the question.
                    if (s.Contains("button_zaplatit: Button \"Provést uzávěrku\""))
                    {
                        app.Do("tap button_zaplatit");                                   // the closing's question offers the way out
                        app.Do("press ZRUŠIT A ZAVŘÍT");
                    }
                    else if (s.Contains("button_zaplatit: Button \"Připojit terminál\"\n"))
                    {
                        app.Do("tap button_zaplatit");                                   // closing waits for the terminal: connect it
                        app.Until(s => s.Contains("[mPOS terminal] payment"));
                        // Skips the wait, so the next round looks at the screen again with the
                        // terminal connected.
                        continue;
                    }
                    else app.Do("tap button_zavrit_csob");
                    // The close may ask for confirmation, and a remaining dialog is confirmed with
                    // its positive button.
                    if (Phone.Invoke(() => Phone.VisibleDialogs.Count) > 0) app.Do("press positive");
                }
                // Waits at most 10 s and does not fail; the loop condition decides whether another
                // round is needed.
                app.Until(s => s.StartsWith("== MainActivity"), 10, fail: false);
            }
            return app.Reset();
        }

        /// <summary>A new process after the app's death has its statics fresh; the app stays loaded here, so the
        /// payment flags it keeps in statics go back to their start values.</summary>
        static void NewProcess()
        {
            // The settings class is found by name in the app's assembly. Its two flags are
            // non-public static properties, so they are set through reflection with a null target.
            var g = typeof(MainActivity).Assembly.GetType("Spedice.GlobalVars");
            foreach (var name in new[] { "CSOB_ActivitySpustena", "CSOB_broadcast_receiver_Aktivni" })
                g.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        /// <summary>
        /// Counts the shipment's receipt rows not yet marked as sent; 0 means every receipt has
        /// gone.
        /// </summary>
        static int Unsent(long shipment)
        {
            using var db = Db();
            return db.ExecuteScalar<int>("Select count(*) From CSOB_uctenka_trida where Shipment_num=? and not OdeslanoWWW", shipment);
        }
        /// <summary>
        /// The screen right after the long press is the row's popup, and that screen is what this
        /// returns.
        /// </summary>
        string Popup(string shipment)
        {
            app.Reset();
            string s = app.Do($"longrow listViewZasilky {app.Row(shipment)}");
            app.Reset();
            return s;
        }

        static void Has(string screen, string part)
        {
            if (!screen.Contains(part)) throw new Xunit.Sdk.XunitException($"no \"{part}\" on the screen:\n{screen}");
        }

        /// <summary>
        /// Skips leading spaces and one marker character, then reads up to the colon: a line "
        /// x12: …" has its colon at 3, so Substring(1, 2) gives 12.
        /// </summary>
        static int Index(string row) => int.Parse(row.TrimStart().Substring(1, row.TrimStart().IndexOf(':') - 1));

        /// <summary>
        /// Reads the number from the list header, e.g. "[5 rows]" gives 5. A missing header leaves
        /// an empty group, and int.Parse throws.
        /// </summary>
        static int Count(string s) => int.Parse(System.Text.RegularExpressions.Regex.Match(s, @"listView_UctenkySeznam: ListView \[(\d+) rows\]").Groups[1].Value);

        /// <summary>
        /// The server's state with no receipts array gives an empty list, and entries that are not
        /// objects are dropped.
        /// </summary>
        List<JsonObject> Receipts() =>
            (JsonNode.Parse(app.Dispatcher(HttpMethod.Get, "state"))["receipts"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();

        /// <summary>The receipt of a shipment the server holds (waits for it up to the seconds given).</summary>
        JsonObject Receipt(string shipment, int seconds = 20) =>
            Until(() => Receipts().LastOrDefault(r => r["shipment_num"]?.ToString() == shipment), seconds);

        /// <summary>
        /// Polls every 500 ms until get returns non-null or the time runs out; 90 s allows about
        /// 180 tries. On timeout it returns null.
        /// </summary>
        static T Until<T>(Func<T> get, int seconds) where T : class
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            T v;
            while ((v = get()) == null && DateTime.UtcNow < end) Thread.Sleep(500);
            return v;
        }
    }
}
