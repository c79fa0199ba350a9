/*
 * Holds the field state of the main menu activity, which Android launches as a single-instance,
 * portrait-only activity that keeps its task state. The fields group the list of shipments and its
 * on-screen widgets, the binding to a background service, SMS broadcast receivers, wake locks,
 * ZXing and Zebra EMDK scanner handles, and the in-progress tachometer photo. Members marked
 * internal can be reached by other types in the same assembly, while private ones serve only this
 * partial class.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Xamarin.Essentials;
using Android.Content.PM;
using Android.Media;
using Android.Support.V4.App;
using Newtonsoft.Json;
using Android;
using Android.Provider;
using ZXing.Mobile;
using Symbol.XamarinEMDK;
using static Android.Provider.MediaStore;
using static Xamarin.Essentials.Permissions;
using Java.IO;
using Android.Support.V7.App;
using Android.Content.Res;
using Android.Graphics;
using Symbol.XamarinEMDK.Barcode;
using Android.Telephony;
using Android.Net;
using Android.Locations;
using Android.Util;
using Java.Net;
using Android.Graphics.Drawables;
using Android.Preferences;
using Android.Accounts;

namespace Spedice
{
    [Activity(
        Label = "Spedice řidič",
        Icon = "@mipmap/ic_spedice_oble_ridic",
        Theme = "@style/ThemeSpedice",
        MainLauncher = false,
        LaunchMode = LaunchMode.SingleInstance,
        AlwaysRetainTaskState = true,
        ScreenOrientation = ScreenOrientation.Portrait)]         //HlavniMenu
    public partial class MainActivity : FragmentActivity
    {
        #region Proměnné spolupracující s vizuální částí aplikace
            /// <summary>
            /// Internal, so the toolbar can be reached from other types in the assembly, not only
            /// from this activity.
            /// </summary>
            internal Android.Widget.Toolbar toolbarHlavniMenu;

            private ListView listViewZasilky;
            private ListViewAdapterZasilka zasilkaAdapter;
            /// <summary>
            /// These three lists hold the items currently shown, which are separate from the
            /// adapter that binds them to the list view.
            /// </summary>
            private List<Zasilka> zasilkyListAktualni;
            private List<ZasilkaZbozi> zasilkyZboziListAktualni;
            private List<Transport> transporListtAktualni;

            private ImageButton imageButton_klavesnice;
            private EditText etxtCarovyKod_Zasilka_JmenoFirmy;

            private TextView textViewListZasilka_ShipmentNum_hlavicka;
            private TextView textViewListZasilka_Kg_hlavicka;
            private TextView textViewListZasilka_m3_hlavicka;

            private TextView textViewListZasilka_footer_celkem_hotovost_cislo;
            /// <summary>
            /// Both Zebra status labels are internal so that scanner code outside this class can
            /// update the footer text.
            /// </summary>
            internal TextView textViewListZasilka_footer_zebra_status_nadpis;
            internal TextView textViewListZasilka_footer_zebra_status_text;

            private Button btnSkenuj;
            private Button btn_main_fotoTachometr;

            private LinearLayout layout_buttony_historie;
            private LinearLayout layout_buttony_zmena_zbozi_bez_soupisky;
            private LinearLayout layout_buttony_foceni_bez_soupisky;
            private Button button_zmena_zbozi_bez_soupisky_potvrdit_cislo_zasilky;
            private Button button_foceni_bez_soupisky_odeslat_vlastni_stredisko;
            private Button button_foceni_bez_soupisky_odeslat_strediska_fofru;
            private Button button_foceni_bez_soupisky_nahrat_z_galerie_vlastni_stredisko;
            private Button button_foceni_bez_soupisky_nahrat_z_galerie_strediska_fofru;
            private Button button_historie_skenovani_1;
            private Button button_historie_skenovani_2;
            private Button button_historie_skenovani_3;

            private EditText editText_foceni_log;

            private LinearLayout layout_main_hlavicka_shipmentu;

            private ProgressBar progressBar_main;
            private ProgressBar progressBar_mainDownload;
        #endregion


        #region Proměnné spolupracující s procesy na pozadí
            private Intent sluzbaKontrolaSpedice;
            private SluzbaKontrolaSpediceConnection sluzbaKontrolaSpediceConnection;
            /// <summary>
            /// The binder and the bound flag go together, and the flag starts false until a service
            /// connection succeeds.
            /// </summary>
            internal SluzbaKontrolaSpediceBinder sluzbaKontrolaSpediceBinder;
            internal bool sluzbaKontrolaSpedice_isBound = false;

            private SmsManager smsManazer;
            private BroadcastReceiver smsSentBroadcastReceiver;
            private BroadcastReceiver smsDeliveredBroadcastReceiver;

            /// <summary>
            /// Notification IDs must be distinct, so the battery-optimization ID is derived from
            /// the base: 9000 - 11 = 8989.
            /// </summary>
            private const int NOTIFICATION_ID_HLASENI = 9000;
            private const int NOTIFICATION_ID_BATTERY_OPTIMIZATION = NOTIFICATION_ID_HLASENI - 11;

            private bool ukoncuji_program = false;
            private bool stahovani_nove_verze = false;

            private bool TxtCarovyKod_JmenoFirmy_nespoustet = false;
            /// <summary>
            /// The totals start at zero, and the cash sum is a double because the amounts may carry
            /// fractions.
            /// </summary>
            private int pocet_zasilek_celkem_za_soupisku = 0;
            private int sum_zasilka_cse_za_soupisku = 0;
            private double sum_hotovost_celkem_za_soupisku = 0;

            /// <summary>
            /// Starts at DateTime.MinValue, which is earlier than any real timestamp, so any
            /// comparison treats it as the oldest possible connection time.
            /// </summary>
            private DateTime DatumCas_posledniho_pripojeni_internetu = DateTime.MinValue;
            private PowerManager power_manager;
            /// <summary>
            /// Two separate wake locks, one dim and one partial, so each can be acquired and
            /// released on its own.
            /// </summary>
            private PowerManager.WakeLock wakeLock_dim;
            private PowerManager.WakeLock wakeLock_partial;
            #endregion


        #region Proměnné spolupracující se skenerem
            /// <summary>
            /// The ZXing scanner and the Zebra EMDK manager, barcode manager and scanner are kept
            /// side by side, and the Zebra handles are internal for access from other types.
            /// </summary>
            private MobileBarcodeScanner ZXingScanner;
            internal EMDKManager zebra_emdkManager;
            internal BarcodeManager zebra_barcodeManager;
            internal Scanner zebra_scanner;
            private ZebraSkener zebra_sken_trida;
        #endregion


        #region Proměnné spolupracující s focením tachometru
            private bool hlaseni_otevreno = false;
            private bool aktualnie_fotografuji_tachometr = false;
            /// <summary>
            /// It has no initializer, so as a field it starts false like the other flags.
            /// </summary>
            private bool zobrazuji_oznameni_TachometrFotit;
            private int fotografuji_id_zasilky = 0;
            private long fotografuji_shipment_num = 0;
            private int fotografuji_shipment_num_rok_zasilky = 0;
            private int fotografuji_shipment_num_pobocka_zasilky = 0;
            /// <summary>
            /// The same new photo is tracked both as a Java file and as an Android content Uri.
            /// </summary>
            private File nova_fotka_cesta;
            private Android.Net.Uri nova_fotka_uri;
        #endregion

        private int counter_zadosti_optimalizace_baterie = 0;

        private bool aktualne_jsem_skenoval_shipment_carovy_kod;



        /// <summary>
        /// This request code identifies the bulk permission request when its result comes back, so
        /// it must not clash with other request codes.
        /// </summary>
        private const int permissionCode_hromadne = 444;
    }
}
