/*
 * Drives the running app through text commands on the shared fixture and checks the plain-text
 * screen dumps that come back. In those dumps each list row starts with '#' and its index comes
 * before the first colon; Shown, Rows, Row and Line read those lines. Most tests begin with Ready,
 * which loads list 1 with grouping and delivered rows switched off and the search field cleared. A
 * test that adds shipments posts them through the fixture's dispatcher and reloads until they
 * show, then removes them in a finally block so later tests see the seed list. Choosing a toggle
 * menu item again switches it back, so each test switches its toggles back before it ends.
 */
using System.Text.Json.Nodes;
using Android.StandIn;
using Xunit;
using static Spedice.Tests.AppFixture;

namespace Spedice.Tests
{
    /// <summary>The shipment list and its screens: search, grouping, removal, detail, goods, re-order, message,
    /// keyboard button, toolbar menu. Runs on NOVAK's seed list CB/D/month/1; shipments a test adds are removed again.</summary>
    [Collection("app")]
    public class ListTests
    {
        /// <summary>
        /// Every class in the "app" collection uses this one fixture, so app state carries over
        /// from one test to the next. Each test therefore undoes what it changes.
        /// </summary>
        readonly AppFixture app;
        public ListTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// The main screen's search field. Type writes into it, and the keyboard test reads its
        /// input type from its line in the dump.
        /// </summary>
        const string Field = "etxtCarovyKod_Zasilka_JmenoFirmy";

        [Fact]
        public void FieldFiltersByCompanyNameOrNumberAndClearingShowsAll()
        {
            Ready();
            Assert.Equal(new[] { "4100120452" }, Shown(Type("lekarna")));                 // no diacritics typed
            Assert.Equal(new[] { "4100120451" }, Shown(Type("U MLÝNA")));                  // upper case, diacritics
            Assert.Equal(new[] { "4100120453" }, Shown(Type("4100120453")));              // shipment number
            // Assert.Subset checks that all four seed numbers are shown once the field is cleared.
            // Other rows may be shown as well.
            Assert.Subset(Shown(Type("")).ToHashSet(), new HashSet<string> { "4100120451", "4100120452", "4100120453", "4100120454" });
        }

        [Fact]
        public void GroupingMergesOneAddressIntoOneRowAndSplitsItAgainWithTheSameTotals()
        {
            // The added second shipment goes to the same address as 4100120451, which gives
            // grouping two shipments to merge into one row.
            WithSecondMlynShipment(() =>
            {
                // This ungrouped screen is the baseline for the header count and the footer
                // totals.
                string before = app.Do("screen");
                string grouped = app.Do("choose menu_zasilky_grupovat_podle_adresy");
                try
                {
                    // Line returns the first line that contains the text, so this is the merged
                    // row. If no line matches it returns "", and the asserts below then fail.
                    string row = Line(grouped, "sloučeno");
                    Assert.Contains("\"2x \"", row);
                    Assert.Contains("\"5 KRT; 1 PAL; \"", row);
                    // 1 250 comes from the seed shipment and 500 from the added one. \D? accepts
                    // any single separator in 1 750, or none.
                    Assert.Matches(@"Dobírka: 1\D?750""", row);                            // 1 250 + 500
                    // The spaces on both sides make this match the number only as a standalone row
                    // of its own.
                    Assert.DoesNotContain(" 4100120451 ", grouped);
                    Assert.Equal(Line(before, "ZÁSILKY ("), Line(grouped, "ZÁSILKY ("));    // a group counts its shipments
                    Assert.Equal(Line(before, "footer_celkem"), Line(grouped, "footer_celkem"));
                }
                finally
                {
                    // This runs even when an assertion above fails, so grouping is switched off
                    // again. The checks here show that splitting keeps both shipments and the same
                    // footer totals.
                    string split = app.Do("choose menu_zasilky_grupovat_podle_adresy");
                    Assert.DoesNotContain("sloučeno", split);
                    Assert.Contains("4100120451", Shown(split));
                    Assert.Contains("4100904101", Shown(split));
                    Assert.Equal(Line(before, "footer_celkem"), Line(split, "footer_celkem"));
                }
            });
            // Three shipments at one address, the first two delivered: the third becomes the group's merged row with the
            // group's goods; once it is delivered too, the group shows no row.
            long[] pila = { 4100904301, 4100904302, 4100904303 };
            // Group 1 is the number of rows shown and group 2 is the total. The totals are read
            // before the three shipments are added.
            var shown = System.Text.RegularExpressions.Regex.Match(Ready(), @"ZÁSILKY \((\d+) z (\d+)\)").Groups;
            // For example, "ZÁSILKY (4 z 5)" gives rows = 4 and all = 5 + 3 = 8.
            int rows = int.Parse(shown[1].Value), all = int.Parse(shown[2].Value) + 3;
            try
            {
                foreach (long num in pila) Add(Shipment(num, "Pila Krajinská", "Krajinská 19", 0));
                // Ready switched delivered rows off, so each delivered shipment drops out of the
                // visible list.
                Deliver(pila[0]);
                Deliver(pila[1]);
                string grouped = app.Do("choose menu_zasilky_grupovat_podle_adresy");
                Assert.Contains("\"1x \" \"Pila Krajinská\" \" / sloučeno /  \"", grouped);
                Assert.DoesNotContain("\"1 KRT; \"", Line(grouped, "Pila Krajinská"));   // the group's goods, not the third's own
                // Only the third shipment is undelivered, so the visible count grows by one while
                // the total counts all three.
                Assert.Contains($"ZÁSILKY ({rows + 1} z {all})", grouped);
                Assert.Equal(rows + 1, Rows(grouped));
                // With grouping on, the row shows the group's name instead of a shipment number,
                // so Deliver finds the row by that text. The toast it waits for still names the
                // number.
                Deliver(pila[2], "Pila Krajinská");
                // Once the last shipment is delivered, the group has no row left and the visible
                // count is back to its value before the shipments were added.
                Assert.Equal(rows, Rows(app.Until(s => s.Contains($"ZÁSILKY ({rows} z {all})"))));
            }
            finally
            {
                app.Reset();
                // Grouping was switched on in the try block, and this switches it off before the
                // three shipments are removed from the server list.
                app.Do("choose menu_zasilky_grupovat_podle_adresy");
                foreach (long num in pila) Remove(num);
            }
        }

        [Fact]
        public void RemovedRowLeavesTheViewOnlyAndDeliveredRowsShowOnRequest()
        {
            Ready();
            // Row turns the shipment number into its row index on the current screen, and longrow
            // opens that row's popup.
            string s = app.Do("longrow listViewZasilky " + Row(app.Do("screen"), "4100120453"));
            s = app.Do("popup popup_Zalsazky_Grid_remove");
            Assert.Contains("Opravdu chcete zásilku 4100120453 odebrat z aktuálního zobrazení?", s);
            s = app.Do("press Odebrat");
            Assert.DoesNotContain("4100120453", Shown(s));
            Assert.Contains("toast: Zásilka odebrána ze seznamu!", s);
            // Clearing the search filters the loaded list again, and the removed shipment is still
            // in it.
            Assert.Contains("4100120453", Shown(Type("")));                              // only the view lost it

            // A separate shipment is delivered here, so none of the seed rows ever become
            // delivered.
            Add(Shipment(4100904201, "Test 4100904201", "Krajinská 17", 0));
            try
            {
                Deliver(4100904201);
                Assert.DoesNotContain("4100904201", Shown(app.Do("screen")));             // delivered rows are hidden
                // This switches delivered rows on. The delivered shipment's row then carries its
                // action type.
                s = app.Do("choose menu_zasilky_zobrazit_vsechny_i_prazdne");
                Assert.Contains("Typ akce: DODÁNÍ ZÁSILKY OK", Line(s, " 4100904201 "));
                // Choosing the item a second time hides delivered rows again, which is the state
                // Ready expects.
                Assert.DoesNotContain("4100904201", Shown(app.Do("choose menu_zasilky_zobrazit_vsechny_i_prazdne")));
            }
            finally
            {
                Remove(4100904201);
            }
        }

        [Fact]
        public void DetailShowsTheShipmentsFields()
        {
            Ready();
            app.Do("longrow listViewZasilky " + Row(app.Do("screen"), "4100120451"));
            // The same popup item opens this detail for a single row. For a merged row it lists
            // the goods of the whole group instead.
            string s = app.Do("popup popup_Zalsazky_Grid_detail_zbozi");
            Assert.StartsWith("== DetailZasilky", s);
            Assert.Contains("textView_DetailZasilky_RadaUdaj: TextView \"4100120451\"", s);
            Assert.Contains("textView_DetailZasilky_CisloZakazky: TextView \"CB\"", s);
            Assert.Contains("textView_DetailZasilky_Jmeno_nazev_odesilatel: TextView \"Pekařství U Mlýna s.r.o.\"", s);   // delivery: recipient below
            Assert.Contains("textView_DetailZasilky_Stat_odesilatel: TextView \"Lannova třída 12\"", s);
            Assert.Contains("textView_DetailZasilky_Adresa_odesilatel: TextView \"37001 České Budějovice\"", s);
            Assert.Contains("textView_DetailZasilky_Jmeno_kontakt_odesilatel: TextView \"Marie Horáková +420 602 111 222\"", s);
            Assert.Contains("textView_DetailZasilky_IC_odesilatel: TextView \"horakova@mlyn.example\"", s);
            Assert.Contains("textView_DetailZasilky_Jmeno_nazev: TextView \"Středisko České Budějovice\"", s);
            // \D? lets the thousands separator be any single character or none.
            Assert.Matches(@"textView_DetailZasilky_EPD: TextView ""Dobírka: 1\D?250""", s);
            Assert.Contains("textView_DetailZasilky_Ucel: TextView \"Vykládka ze dvora\"", s);
            // The back button returns to the main list screen.
            Assert.StartsWith("== MainActivity", app.Do("tap imageButton_back"));
        }

        [Fact]
        public void GoodsOfAGroupedRowListEveryShipmentsGoods()
        {
            WithSecondMlynShipment(() =>
            {
                string s = app.Do("choose menu_zasilky_grupovat_podle_adresy");
                try
                {
                    app.Do("longrow listViewZasilky " + Row(s, "sloučeno"));
                    s = app.Do("popup popup_Zalsazky_Grid_detail_zbozi");
                    // A merged row has no single shipment number, so the number field shows a word
                    // instead.
                    Assert.Contains("textView_DetailZasilky_RadaUdaj: TextView \"sloučené\"", s);
                    string goods = Line(s, "tb_DetailZasilky_Addinfo");
                    // Every goods entry sits on one dump line, and its inner line breaks appear as
                    // a literal backslash-n, which the verbatim "\\n" matches. \D stands for
                    // either decimal separator.
                    Assert.Matches(@"4100120451-1:  2 KRT Mouka hladká 10 kg 20\D4 kg 0\D04 m3 \\n  rozměry šdv: 0\D3 x 0\D4 x 0\D2 m", goods);
                    Assert.Contains("4100120451-2:  1 PAL Cukr krystal 310 kg", goods);
                    Assert.Contains("4100904101-1:  3 KRT Droždí 9 kg", goods);
                    app.Do("tap imageButton_back");
                }
                finally
                {
                    app.Reset();
                    // This switches grouping off, even if an assertion failed.
                    app.Do("choose menu_zasilky_grupovat_podle_adresy");
                }
            });
        }

        [Fact]
        public void ReorderedRowsShowInTheNewOrderAndAlphabeticOrderTogglesBack()
        {
            Ready();
            string s = app.Do("choose menu_zasilky_spravuj_radit");
            Assert.StartsWith("== SeraditShipmenty", s);
            Assert.Contains("imageView_radekZasilka_Seradit_nahoru: ImageButton [@mipmap/ic_sipkaNahoru_1]", s);   // "up" mode
            // In up mode a tap moves the row one place up, so 4100120453 passes 4100120452. The
            // finally block taps 4100120452 to swap them back.
            s = app.Do("row listView_SeraditZasilky " + Row(s, "4100120453"));
            try
            {
                Assert.True(Before(s, "4100120453", "4100120452"));
                s = app.Do("tap button_back");
                Assert.StartsWith("== MainActivity", s);
                // The new order is still in force after the main screen is shown again.
                Assert.True(Before(s, "4100120453", "4100120452"));

                s = app.Do("choose menu_zasilky_serad_podle_abecedy");
                Assert.Contains("Zásilky byly seřazeny podle abecedy.", s);
                // The expected order is not numeric order. The range filter keeps only the four
                // seed numbers, and string comparison of equal-length digit strings works like
                // numeric comparison.
                Assert.Equal(new[] { "4100120453", "4100120452", "4100120451", "4100120454" }, Shown(s).Where(n => n.CompareTo("4100120451") >= 0 && n.CompareTo("4100120454") <= 0));
                s = app.Do("choose menu_zasilky_serad_podle_abecedy");
                Assert.Contains("Zásilky byly seřazeny podle pořadí na soupisce.", s);
                // Switching back to list order restores the manual order made above, not the seed
                // order.
                Assert.True(Before(s, "4100120453", "4100120452"));
            }
            finally
            {
                app.Reset();
                s = app.Do("choose menu_zasilky_spravuj_radit");
                s = app.Do("row listView_SeraditZasilky " + Row(s, "4100120452"));       // back to the seed order
                Assert.True(Before(s, "4100120452", "4100120453"));
                app.Do("tap button_back");
            }
        }

        [Fact]
        public void MessageListsTheShipmentNumber()
        {
            Ready();
            app.Do("longrow listViewZasilky " + Row(app.Do("screen"), "4100120452"));
            // The message dialog is filled in with the list's prefix and the row's shipment
            // number.
            string s = app.Do("popup popup_Zalsazky_Grid_navigace_posli_zpravu");
            Assert.Contains("textView_zprava_nadpis: TextView \"Seznam zásilek\"", s);
            Assert.Contains("textView_zprava_info: EditText \"CB CB 4100120452 CB\"", s);
            // Sending closes the dialog, so the next screen no longer has its text field.
            Assert.DoesNotContain("textView_zprava_info", app.Do("tap btnZprava"));
        }

        [Fact]
        public void KeyboardButtonSwitchesBetweenNumericAndTextKeyboard()
        {
            // This joins the button's line with the field's own line (the ':' picks that line), so
            // one regex can check the icon and the input type together.
            string Keyboard(string screen) => Line(screen, "imageButton_klavesnice") + Line(screen, Field + ":");
            // [\[ ]number[,\]] matches number only as a whole entry in the field's bracketed
            // input-type list.
            Assert.Matches(@"\[@drawable/dialpad_48px\].*[\[ ]number[,\]]", Keyboard(Ready()));         // the app starts numeric
            string text = Keyboard(app.Do("tap imageButton_klavesnice"));
            Assert.Matches(@"\[@drawable/keyboard_48px\]", text);
            Assert.DoesNotMatch(@"[\[ ]number[,\]]", text);
            // A second tap restores the numeric keyboard and its icon.
            Assert.Matches(@"\[@drawable/dialpad_48px\].*[\[ ]number[,\]]", Keyboard(app.Do("tap imageButton_klavesnice")));
        }

        [Fact]
        public void LoginRetitlesTheOneLoginItemAndSplittingAGroupUnchecksTheOneGroupingItem()
        {
            app.LogIn();
            app.Reset();
            string menu = app.Do("menu");
            Assert.Contains("menu_log_odhlaseni_ridice: \"Odhlásit (Novák)\"", menu);
            // Exactly one menu line mentions logout or login, so logging in renames the item
            // instead of adding a second one.
            Assert.Single(menu.Split('\n'), l => l.Contains("Odhlásit") || l.Contains("Přihlášení řidiče"));
            WithSecondMlynShipment(() =>
            {
                string s = app.Do("choose menu_zasilky_grupovat_podle_adresy");
                app.Do("longrow listViewZasilky " + Row(s, "sloučeno"));
                // Paying from a merged row first asks whether to split the group.
                Assert.Contains("[dialog \"SLOUČENÉ ZÁSILKY!\"]", app.Do("popup popup_Zalsazky_Grid_zaplatit"));
                s = app.Do("press ANO ROZDĚLIT");
                Assert.DoesNotContain("sloučeno", s);
                Assert.Contains("etxtCarovyKod_Zasilka_JmenoFirmy: EditText \"Pekařství U Mlýna s.r.o.\"", s);
                // The order of the two split rows is not asserted, only which rows they are.
                Assert.Equal(new[] { "4100120451", "4100904101" }, Shown(s).OrderBy(n => n));
                // Splitting also unchecks the grouping item, so no toggle is needed afterwards.
                Assert.Contains("menu_zasilky_grupovat_podle_adresy: \"Slučovat zásilky podle adresy\" [unchecked]", app.Do("menu"));
                Assert.StartsWith("! no menu item", app.Do("choose menu_fotografovat_tachometr"));   // list 1 takes no odometer photos
            });
        }

        // ---- helpers ----

        static JsonObject Shipment(long num, string name, string street, double dobirka, string goods = "Zboží", int kusy = 1) => new()
        {
            ["ZASILKA"] = num % 1000000, ["SHIPMENT_NUM"] = num, ["NAME"] = name, ["STREET"] = street, ["POSTCODE"] = "37001",
            ["CITY"] = "České Budějovice", ["DOBIRKA"] = dobirka,
            ["ZBOZI"] = new JsonArray(new JsonObject { ["RANK"] = 1, ["KUSY"] = kusy, ["BALENI"] = "KRT", ["NAZEV_ZBOZI"] = goods, ["HMOTNOST"] = 9 }),
        };

        /// <summary>Runs the test with a second shipment to the bakery's address on the list (grouping off), then removes it.</summary>
        void WithSecondMlynShipment(Action test)
        {
            // Ready runs before the add, so the new shipment arrives with grouping off.
            Ready();
            try
            {
                // The second shipment has 500 cash on delivery and three cartons of goods, which
                // gives the merged totals asserted above.
                Add(Shipment(4100904101, "Pekařství U Mlýna s.r.o.", "Lannova třída 12", 500, "Droždí", 3));
                test();
            }
            finally
            {
                // This runs even if the test throws, so the extra shipment never outlives the
                // test.
                Remove(4100904101);
            }
        }

        /// <summary>NOVAK logged in, list CB/D/month/1 loaded, grouping and delivered rows off, the whole list shown.</summary>
        string Ready()
        {
            app.LoggedInWithList(1);
            string menu = app.Do("menu");
            foreach (var item in new[] { "menu_zasilky_grupovat_podle_adresy", "menu_zasilky_zobrazit_vsechny_i_prazdne" })
            {
                // Menu item lines are indented by two spaces and end in "[checked]" when on. Only
                // checked items are chosen, and choosing one switches it off.
                if (Line(menu, "  " + item + ":").EndsWith("[checked]")) app.Do("choose " + item);
            }
            // The cleared field shows the whole list, and that screen is what Ready returns.
            return Type("");
        }

        /// <summary>Reloads the list from the server (toolbar "Nahrát data soupisky") until the screen shows the outcome.</summary>
        void Reload(Func<string, bool> done)
        {
            app.Reset();
            // The toolbar subtitle item reloads the list from the server.
            app.Do("choose menu_subtitle_soupiska");
            // The outcome is checked on a new screen dump every time Wait evaluates the condition.
            Wait(() => done(app.Do("screen")));
            app.Reset();
        }

        void Add(JsonObject z)
        {
            // Month comes from the fixture, so the shipment goes into the same list CB/D/month/1
            // the app has loaded.
            app.Dispatcher(HttpMethod.Post, $"lists/CB/D/{Month}/1/shipments", z.ToJsonString());
            // The reload counts as done once the new number is among the row numbers.
            Reload(s => Shown(s).Contains(z["SHIPMENT_NUM"].ToString()));
        }

        void Remove(long num)
        {
            app.Dispatcher(HttpMethod.Delete, $"lists/CB/D/{Month}/1/shipments/{num}");
            // The reloaded screen reports the removal under a newly removed shipments notice that
            // contains the number.
            Reload(s => s.Contains("NOVĚ ODEBRANÉ ZÁSILKY") && s.Contains(num.ToString()));
        }

        /// <summary>Delivers the shipment from its row's (or the row with that text's) popup ("Dodání zásilky", confirmed) and waits for the app's toast.</summary>
        void Deliver(long num, string row = null)
        {
            app.Do("gps 48.9759 14.4803");
            // When row is given it is matched instead of the number, as for a merged row.
            app.Do("row listViewZasilky " + Row(app.Do("screen"), row ?? num.ToString()));
            app.Do("popup item_status_doruceni");
            // The toast count is taken before confirming, so only toasts raised after this point
            // are searched.
            int mark = Phone.Toasts.Count;
            app.Do("press Potvrdit");
            Wait(() => Toasted("Dodání zásilky " + num, mark));
        }

        /// <summary>Types into the field key by key, as the keyboard does (the field acts on each change); "" clears it.</summary>
        string Type(string text)
        {
            string s = "";
            // When the text is empty, typing "x" first makes sure clearing is a real change even
            // if the field was already empty. The loop then types text[..0], which is "".
            if (text == "") app.Do("type " + Field + " x");
            // For text "abc" this types "a", "ab" and "abc", and only the screen after the last
            // keystroke is returned.
            for (int i = text == "" ? 0 : 1; i <= text.Length; i++) s = app.Do("type " + Field + " " + text[..i]);
            return s;
        }

        /// <summary>The shipment numbers of the list rows on the screen, top down.</summary>
        static List<string> Shown(string screen) => screen.Split('\n').Where(l => l.TrimStart().StartsWith('#'))
            .Select(l => System.Text.RegularExpressions.Regex.Match(l, @" (\d{10}) ").Groups[1].Value).Where(n => n != "").ToList();

        /// <summary>
        /// This counts every row, including merged rows that have no ten-digit number and so are
        /// left out by Shown.
        /// </summary>
        static int Rows(string screen) => screen.Split('\n').Count(l => l.TrimStart().StartsWith('#'));

        /// <summary>
        /// This is false when first is missing. It is also false when second is missing, because
        /// IndexOf then returns -1.
        /// </summary>
        static bool Before(string screen, string first, string second) => Shown(screen).IndexOf(first) is int i && i >= 0 && i < Shown(screen).IndexOf(second);

        /// <summary>
        /// A missing line gives "", so asserts on it fail instead of throwing a null reference.
        /// </summary>
        static string Line(string screen, string part) => screen.Split('\n').FirstOrDefault(l => l.Contains(part))?.TrimEnd() ?? "";

        /// <summary>The index of the list row containing this text.</summary>
        static string Row(string screen, string part)
        {
            // First throws when no row contains the text, which stops the test right there.
            string l = screen.Split('\n').Select(x => x.Trim()).First(x => x.StartsWith('#') && x.Contains(part));
            // For a row "#12: ..." this returns "12".
            return l.Substring(1, l.IndexOf(':') - 1);
        }

        /// <summary>
        /// The toast list is locked while it is read, because toasts can be added to it at the same
        /// time. Skip(mark) leaves out the older toasts.
        /// </summary>
        static bool Toasted(string text, int mark) { lock (Phone.Toasts) return Phone.Toasts.Skip(mark).Contains(text); }
    }
}
