/*
 * Holds process-wide state as static members of GlobalVars, plus several enums and two small data
 * classes. Nothing here computes anything: apart from two alias properties, every member is a
 * plain field or auto-property that other code writes and reads directly, so the main contract is
 * the value each one starts with. Members without an initializer hold the type default (null, 0,
 * false, DateTime.MinValue) until a caller assigns them. No member is guarded by a lock, so code
 * on timer threads and on the UI thread reads and writes the same single copy.
 */
using System;
using System.Timers;
using Android.Content;
using Android.Locations;
using Android.Media;

namespace Spedice
{
    /// <summary>
    /// Static, so its members live for the whole process and cannot be reset as a group; returning
    /// to a clean state means assigning each member back by hand.
    /// </summary>
    public static class GlobalVars
    {
        /// <summary>
        /// These timers start null. Once created, a System.Timers.Timer raises Elapsed on a
        /// thread-pool thread unless a SynchronizingObject is set, so handlers that touch views
        /// must switch back to the UI thread themselves.
        /// </summary>
        internal static System.Timers.Timer TimerMainActivity;
        internal static System.Timers.Timer timerKontrolaFungovani;
        internal static System.Timers.Timer timerTachometrFoto;
        internal static System.Timers.Timer TimerWakelockMainActivity;

        /// <summary>
        /// This is the only bool here that starts true; every other bool field and property starts
        /// false.
        /// </summary>
        internal static bool opravneni_gps_udeleno = true;

        /// <summary>
        /// Plain string slots that start null. Code that reads them before anything is assigned
        /// gets null, not an empty string.
        /// </summary>
        internal static string FragmentPogressbar_vstup1;
        internal static string FragmentPogressbar_vstup2;
        internal static string FragmentZprava_vstup1;

        internal static bool Neodesilat_data
        {
            get;
            set;
        }

        internal static int VerzeCislo
        {
            get;
            set;
        }

        internal static int BetaverzeCislo
        {
            get;
            set;
        }

        internal static string VerzeNazev
        {
            get;
            set;
        }

        internal static string VerzeDatum
        {
            get;
            set;
        }

        internal static string ID_zarizeni_string
        {
            get;
            set;
        }
        internal static string Telefonni_cislo_vlastni
        {
            get;
            set;
        }

        internal static bool AplikaceJeVPozadi
        {
            get;
            set;
        }

        internal static bool ZobrazovatToasty
        {
            get;
            set;
        }

        internal static bool ErrorLog_odesilatVse
        {
            get;
            set;
        }

        internal static bool LogovatTimery
        {
            get;
            set;
        }

        internal static bool MapyNavigaceZobrazAdresu
        {
            get;
            set;
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so an elapsed-time check against it reads as very long ago
        /// until the first assignment.
        /// </summary>
        internal static DateTime DatumCasPoslednihoOdeslaniNeprovedenychAkci
        {
            get;
            set;
        }

        /// <summary>
        /// The AktualneOdesilam_ flags all start false, and nothing in this class sets or clears
        /// them.
        /// </summary>
        internal static bool AktualneOdesilam_NeprovedeneAkceGPS
        {
            get;
            set;
        }

        internal static bool AktualneOdesilam_ErrorLog
        {
            get;
            set;
        }

        internal static bool AktualneOdesilam_GoodsChange
        {
            get;
            set;
        }

        internal static bool AktualneZobrazenoHlaseni_kontrolaCasuGPS
        {
            get;
            set;
        }

        internal static string StringPredaniTextu
        {
            get;
            set;
        }

        internal static bool Radit_zasilky_podle_abecedy
        {
            get;
            set;
        }

        internal static int SirkaObrazovky
        {
            get;
            set;
        }

        internal static int VyskaObrazovky
        {
            get;
            set;
        }

        internal static bool Zarizeni_je_zebra
        {
            get;
            set;
        }

        internal static bool ZebraSkennerAktivni
        {
            get;
            set;
        }

        internal static bool ZebraSkennerChciInicializovat
        {
            get;
            set;
        }

        /// <summary>
        /// Both connections start null and can be used only after some caller opens them and stores
        /// them here. The path properties next to them are stored separately, and this class does
        /// not tie them to the connections.
        /// </summary>
        internal static SQLite.SQLiteConnection Databaze;
        /// <summary>
        /// Created once when the type is initialized and never replaced, so every caller that locks
        /// on it locks on the same instance. This class itself never takes the lock.
        /// </summary>
        internal static Object CollisionLock = new Object();
        internal static string CestaDbSqlite
        {
            get;
            set;
        }

        /// <summary>
        /// Starts null, so callers must check for null before using it.
        /// </summary>
        internal static Android.Media.MediaPlayer zvuk_tachometr;

        internal static SQLite.SQLiteConnection DatabazeFoto;
        internal static string CestaDbSqliteFoto
        {
            get;
            set;
        }

        internal static string UsernameRidic
        {
            get;
            set;
        }

        internal static int IdGlobalRidice
        {
            get;
            set;
        }

        internal static string JmenoRidic
        {
            get;
            set;
        }

        internal static string PrijmeniRidic
        {
            get;
            set;
        }

        internal static bool PrihlaseniRidiceOK
        {
            get;
            set;
        }

        internal static DateTime PosledniPrihlaseniRidiceDatum
        {
            get;
            set;
        }

        /// <summary>
        /// This is an alias, not a separate value. Both get and set go to Stredisko_velralor, so
        /// writing either name changes what both names return.
        /// </summary>
        internal static string Stredisko_fofr
        {
            get => Stredisko_velralor;
            set => Stredisko_velralor = value;
        }
        internal static string Stredisko_velralor { get; set; }

        /// <summary>
        /// These coordinate doubles start at 0.0, which is also a valid coordinate. An unset
        /// position therefore cannot be told apart from a real 0,0 reading by its value alone.
        /// </summary>
        internal static double GpsPolohaStrediskaFofru_sirka
        {
            get;
            set;
        }

        internal static double GpsPolohaStrediskaFofru_delka
        {
            get;
            set;
        }

        internal static double GpsVzdalenostKmAktualniOdStrediskaFofru
        {
            get;
            set;
        }

        internal static int Aktualni_soupiska_TransportID
        {
            get;
            set;
        }

        internal static string Aktualni_soupiska_PD
        {
            get;
            set;
        }

        internal static int Aktualni_soupiska_mesic
        {
            get;
            set;
        }

        internal static int Aktualni_soupiska_cislo
        {
            get;
            set;
        }

        internal static string Aktualni_soupiska_text
        {
            get;
            set;
        }

        internal static string Aktualni_soupiska_text_bez_strediska
        {
            get;
            set;
        }

        /// <summary>
        /// Starts at DateTime.MinValue until a value is assigned.
        /// </summary>
        internal static DateTime Aktualni_soupiska_datum_posledniho_nastaveni
        {
            get;
            set;
        }
        internal static bool Aktualni_soupiska_Fotit_tachometr
        {
            get;
            set;
        }

        internal static int Pocet_fotografii_tachometrStart
        {
            get;
            set;
        }

        internal static int Pocet_fotografii_tachometrKonec
        {
            get;
            set;
        }

        internal static bool Zobrazovat_vsechny_i_dorucene_zasilky
        {
            get;
            set;
        }

        internal static bool Grupovat_zasilky_podle_adresy
        {
            get;
            set;
        }

        internal static long Filtrovat_shipment_z_google_mapy
        {
            get;
            set;
        }

        internal static int RokAktualni
        {
            get;
            set;
        }

        internal static int PobockaAktualni
        {
            get;
            set;
        }

        internal static int ProgramPrvniSpusteni
        {
            get;
            set;
        }

        internal static bool ZobrazitAktualizaceProgramu
        {
            get;
            set;
        }

        /// <summary>
        /// The MaxId counters all start at 0. This class never updates them.
        /// </summary>
        internal static int MaxIdZasilka
        {
            get;
            set;
        }

        internal static int MaxIdZbozi
        {
            get;
            set;
        }

        internal static int MaxIdZboziZmeneno
        {
            get;
            set;
        }

        internal static int MaxIdTransport
        {
            get;
            set;
        }

        internal static int MaxIdNeprovedeneAkce
        {
            get;
            set;
        }

        internal static int MaxIdErrorLog
        {
            get;
            set;
        }

        internal static int MaxIdZasilkaFoto
        {
            get;
            set;
        }

        /// <summary>
        /// Starts null and holds whatever Context a caller stores here.
        /// </summary>
        internal static Context Context_main_activity
        {
            get;
            set;
        }

        /// <summary>
        /// Starts null, so callers must check for null before they read coordinates from it.
        /// </summary>
        internal static Location GpsCurrentLocation
        {
            get;
            set;
        }

        internal static Location KruhStredLocation
        {
            get;
            set;
        }

        internal static double KruhStredLocationPosledni_longitude
        {
            get;
            set;
        }

        internal static double KruhStredLocationPosledni_latitude
        {
            get;
            set;
        }

        /// <summary>
        /// The two KruhStredLocationPosledni_ doubles start at 0.0, so their values alone cannot
        /// show whether they were ever set. This flag is separate state that callers set
        /// themselves.
        /// </summary>
        internal static bool KruhStredLocationPosledni_jiz_jednou_nacteno
        {
            get;
            set;
        }

        internal static double DistanceKmOdStreduKruhu
        {
            get;
            set;
        }

        internal static double DistanceNesmyslna
        {
            get;
            set;
        }

        internal static int DistanceNesmyslnaCount
        {
            get;
            set;
        }

        internal static double GpsVzdalenostKmCelkem
        {
            get;
            set;
        }

        internal static DateTime GpsDatumCasPosledniAktualizace
        {
            get;
            set;
        }

        /// <summary>
        /// Starts null. The value is assigned at run time and is not stored in this class.
        /// </summary>
        internal static string APIkeyGoogle
        {
            get;
            set;
        }

        internal static bool Gps_probiha_vypocet
        {
            get;
            set;
        }

        internal static double GPS_location_posledni_longitude
        {
            get;
            set;
        }

        internal static double GPS_location_posledni_latitude
        {
            get;
            set;
        }

        internal static int GPS_interval_ms
        {
            get;
            set;
        }

        internal static int GPS_prumejruj_pocet_poloh
        {
            get;
            set;
        }

        internal static bool Aktualne_menim_zbozi_neodesilat
        {
            get;
            set;
        }

        internal static bool Aktualne_mam_otevreny_log_neodesilat
        {
            get;
            set;
        }

        internal static string WWW_adresa_VELRALOR_domena
        {
            get;
            set;
        }

        internal static string WWW_adresa_TRAFO_domena
        {
            get;
            set;
        }
        /// <summary>
        /// Alias of WWW_adresa_TRAFO_domena. Get and set share one backing value, so writing either
        /// name changes what both names return.
        /// </summary>
        internal static string WWW_adresa_VALNEVIK_domena { get => WWW_adresa_TRAFO_domena; set => WWW_adresa_TRAFO_domena = value; }

        internal static bool CSOB_ActivitySpustena
        {
            get;
            set;
        }

        internal static bool CSOB_broadcast_receiver_Aktivni
        {
            get;
            set;
        }

        internal static int CSOB_MaxIdUctenka
        {
            get;
            set;
        }

        internal static string Terminal_ID_CSOB_aktualni
        {
            get;
            set;
        }

        internal static string Transaction_Id_CSOB_posledni
        {
            get;
            set;
        }

        internal static string Auth_code_CSOB_posledni
        {
            get;
            set;
        }

        internal static bool AktualneOdesilam_CSOB_uctenky
        {
            get;
            set;
        }

        internal static System.Timers.Timer TimerCsob_UctenkaOdeslani
        {
            get;
            set;
        }

        internal static DateTime Csob_mPos_posledniSpusteni
        {
            get;
            set;
        }

        internal static string Csob_verze_mPos
        {
            get;
            set;
        }
        /// <summary>
        /// This is the only string here with a literal starting value. These three are bare fields
        /// with no accessors. Cas_NetworkTimeNTP starts at DateTime.MinValue and
        /// idCSOBActivityRandom_global starts at 0.
        /// </summary>
        internal static string CSOB_token_login = "SpediceRidic";
        internal static DateTime Cas_NetworkTimeNTP;
        internal static int idCSOBActivityRandom_global;

        /// <summary>
        /// Left unassigned, this field holds 0, which is ModProgramu.Ridic.
        /// </summary>
        internal static ModProgramu Mod_programu_spedice;

        /// <summary>
        /// Spedice, ZobrazitSeznamZasilek and ZminZasilky_NaMobilu are all set to Ridic (0), so
        /// they are aliases. A value compared against any of them matches the same 0. ToString() on
        /// 0 may return any of the four names, so the name cannot tell them apart.
        /// </summary>
        internal enum ModProgramu
        {
            Ridic = 0,
            FotoBezSoupisky = 1,
            ZmenaZbozi_BezDat = 2,
            Spedice = Ridic,
            ZobrazitSeznamZasilek = Ridic,
            ZminZasilky_NaMobilu = Ridic,
        }

        /// <summary>
        /// The values are explicit and not contiguous: _Start and _Konec are 131 and 132, right
        /// after 130, and the two gallery members sit at 10001 and 10002. A number with no member,
        /// such as 0, is still a legal Foto_TypAkce and prints as that number.
        /// </summary>
        internal enum Foto_TypAkce
        {
           FotoŘidič = 100,
           DodacíList = 110,
           FotoBezDat = 120,
           FotografieTachometruSoupisky = 130,
           FotoTachometruSoupisky_Start = 131,
           FotoTachometruSoupisky_Konec = 132,
            FotoID_zGalerie_na_stredisko = 10001,
            FotoID_zGalerie_na_fofr = 10002,
    }

        /// <summary>
        /// Declaration order differs from value order: SvozZasilkyOK is 11 but listed after 2, and
        /// Nedodani_OsobniOdber is 12. ListViewAdapterZasilka.GetView turns an int TypAkce into
        /// display text with its own literal checks for 0 to 12 instead of using this enum. Adding
        /// or renumbering a member here needs the same change there.
        /// </summary>
        internal enum TypAkceZasilkyEnum
        {
           ŽádnáAkce = 0,
           SamostatnáGPSdata = 1,
           DodáníZásilkyOK = 2,
           SvozZasilkyOK = 11,
           Nedodani_NezastizenZakaznik = 3,
           Nedodani_NeniHotovost = 4,
           Nedodani_DohodaJinyTermin = 5,
           Nedodani_PoskozenaZasilka = 6,
           Nedodani_OdmitnutiZakaznikem = 7,
           Nedodani_ChybnaAdresa = 8,
           Nedodani_JinyNeobjektivniDuvod = 9,
           Nedodani_NekompletniAdresa = 10,
           Nedodani_OsobniOdber = 12,
    }

        /// <summary>
        /// UNKNOWN is an alias of UNAVAILABLE (both 0), so a value of 0 cannot show which was
        /// meant, and ToString() may return either name. NOT_LOGGED_IN (-1) and NEINICIALIZOVANO
        /// (-9) lie outside the run 0 to 6, so a check such as value &gt; 0 excludes them along
        /// with 0.
        /// </summary>
        internal enum TerminalState
        {
            AVAILABLE = 1,
            UNAVAILABLE = 0,
            BUSY = 2,
            FAILURE = 3,
            NOT_LOGGED_IN = -1,
            NEINICIALIZOVANO = -9,
            UNKNOWN = UNAVAILABLE,
            INITIALIZED = 4,
            OFFLINE = 5,
            HTTP_CONNECTION_FAILURE = 6,
        }

        /// <summary>
        /// Numbering starts at 1, so default(CsobTransakce) and any unassigned field of this type
        /// hold 0, which matches none of the three members.
        /// </summary>
        internal enum CsobTransakce
        {
            UloženoKOdeslani = 1,
            UloženoObchodník = 2,
            Uzávěrka = 3,
        }

    }

    /// <summary>
    /// Plain holder for one coordinate pair. Both values start at 0.0, and nothing here checks the
    /// range of either one.
    /// </summary>
    class GPS_souradnice_trida
    {
        internal double Longitude_delka
        {
            get;
            set;
        }

        internal double Latitude_sirka
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds two DateTime values side by side without comparing them. Both start at
    /// DateTime.MinValue until assigned.
    /// </summary>
    class KontrolaCasuGPS
    {
        internal DateTime CasGPS
        {
            get;
            set;
        }

        internal DateTime CasZarizeni
        {
            get;
            set;
        }
    }
}
