/*
 * A screen that computes the great-circle distance between two coordinates typed into four fields,
 * using two variants of the haversine formula, and shows both results in metres. OnCreate prefills
 * both points with the current GPS position when one exists, so the first calculation gives zero
 * until a field is edited. The two static methods take degrees, return kilometres and can be
 * called without the activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using System;
using Android.Support.V7.App;
using ZXing.Net.Mobile.Android;
using ZXing.Mobile;
using Environment = System.Environment;

namespace Spedice
{
    //Experimentální, jen pro testy měření vzdálenosti dle zeměpisné šířky a délky
    [Activity(Label = "GPS Haversine Spedice", MainLauncher = false, Icon = "@mipmap/ic_spedice_oble_ridic", Theme = "@style/ThemeSpedice", LaunchMode = LaunchMode.SingleInstance, ScreenOrientation = ScreenOrientation.Portrait)]
    public class GPSHaversine : Activity
    {
        private EditText edit_haversine_sirka_od;
        private EditText edit_haversine_delka_od;
        private EditText edit_haversine_sirka_do;
        private EditText edit_haversine_delka_do;
        private TextView textView_haversine_vypocteno;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Sets the global flag Aktualne_mam_otevreny_log_neodesilat; nothing in this class
            // sets it back.
            GlobalVars.Aktualne_mam_otevreny_log_neodesilat = true;

            try
            {
                // RequestFeature must run before SetContentView; any exception is ignored and the
                // screen keeps its title.
                Window.RequestFeature(WindowFeatures.NoTitle);
            }
            catch { }
            try
            {
                SetContentView(Resource.Layout.GPSHaversine); //celá obrazovka
                edit_haversine_sirka_od = FindViewById<EditText>(Resource.Id.editText_haversine_sirka_od);
                edit_haversine_delka_od = FindViewById<EditText>(Resource.Id.editText_haversine_delka_od);
                edit_haversine_sirka_do = FindViewById<EditText>(Resource.Id.editText_haversine_sirka_do);
                edit_haversine_delka_do = FindViewById<EditText>(Resource.Id.editText_haversine_delka_do);

                ImageButton imageButton_hlavniformular_zavrit = FindViewById<ImageButton>(Resource.Id.imageButton_haversine_zavrit);
                imageButton_hlavniformular_zavrit.Click += delegate
                {
                    Finish();

                };


                Button button_haversine_vypocti = FindViewById<Button>(Resource.Id.button_haversine_vypocti);
                button_haversine_vypocti.Click += Button_haversine_vypocti_Click;
                textView_haversine_vypocteno = FindViewById<TextView>(Resource.Id.textView_haversine_vypocteno);

                // Without a current position, the fields keep the content the layout defines.
                if(GlobalVars.GpsCurrentLocation != null)
                {
                    //zobrazit GPS polohu ve formuláři - nastavit polohu do přehledu
                    edit_haversine_sirka_od.Text = GlobalVars.GpsCurrentLocation.Latitude.ToString();
                    edit_haversine_sirka_do.Text = GlobalVars.GpsCurrentLocation.Latitude.ToString();
                    edit_haversine_delka_od.Text = GlobalVars.GpsCurrentLocation.Longitude.ToString();
                    edit_haversine_delka_do.Text = GlobalVars.GpsCurrentLocation.Longitude.ToString();
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba OnCreate GPSHaversine výpočet!" + Environment.NewLine + ex.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba OnCreate GPSHaversine výpočet!" + Environment.NewLine + ex.Message);
            }
        }

        private void Button_haversine_vypocti_Click(object sender, EventArgs e)
        {
            try
            {
                textView_haversine_vypocteno.Text = "Vypočtená vzdálenost:" + Environment.NewLine;
                // The sirka fields hold latitude and the delka fields longitude, as OnCreate fills
                // them; each is parsed through Funkce.StringToDouble.
                double sirkaod = Funkce.StringToDouble(edit_haversine_sirka_od.Text);
                double sirkado = Funkce.StringToDouble(edit_haversine_sirka_do.Text);
                double delkaod = Funkce.StringToDouble(edit_haversine_delka_od.Text);
                double delkado = Funkce.StringToDouble(edit_haversine_delka_do.Text);
                double vzdalenost = GPS_vzdalenost_vypocet_haversine(sirkaod, delkaod, sirkado, delkado);
                double vzdalenost2 = GPS_vzdalenost_vypocet_haversine_v2(sirkaod, delkaod, sirkado, delkado);
                // Both methods return kilometres, so multiplying by 1000 gives metres. They differ
                // only in how pi and the differences are formed, so both lines should show the
                // same value.
                textView_haversine_vypocteno.Text += (vzdalenost * 1000).ToString() + " m" + Environment.NewLine;
                textView_haversine_vypocteno.Text += (vzdalenost2 * 1000).ToString() + " m verze 2 test";

            }
            catch (Exception ex)
            {
                Funkce.ShowToast("Chyba při výpočtu Haversine vzdálenosti!" + Environment.NewLine + ex.Message);
                Funkce.ErrorLogZapisZaznam(1, "Chyba při výpočtu Haversine vzdálenosti!" + Environment.NewLine + ex.Message);
            }

        }

        /// <summary>
        /// Haversine Výpočet vzádlenosti v km dvou zeměpisných poloh
        /// </summary>
        /// <param name="Lat1"></param>
        /// <param name="Long1"></param>
        /// <param name="Lat2"></param>
        /// <param name="Long2"></param>
        /// <returns></returns>
        internal static double GPS_vzdalenost_vypocet_haversine(double Lat1, double Long1, double Lat2, double Long2)
        {
            // double.MinValue marks failure and is returned unchanged if any step throws.
            double d = double.MinValue;
            try
            {
                double convLat1 = Lat1 * (System.Math.PI / 180.0);
                double convLong1 = Long1 * (System.Math.PI / 180.0);
                double convLat2 = Lat2 * (System.Math.PI / 180.0);
                double convLong2 = Long2 * (System.Math.PI / 180.0);
                double longdifferences = convLong2 - convLong1;
                double latdifference = convLat2 - convLat1;

                // h is the haversine of the central angle. For example, from 0,0 to 0,1 the
                // longitude difference is 0.0174533 rad, h = sin²(0.0087266) ≈ 0.00007615, a =
                // 2·atan2(√h, √(1−h)) ≈ 0.0174533, and d ≈ 6378.137 × 0.0174533 ≈ 111.32 km.
                double h = System.Math.Pow(System.Math.Sin(latdifference / 2.0), 2.0) + System.Math.Cos(convLat1) * System.Math.Cos(convLat2) * System.Math.Pow(System.Math.Sin((longdifferences / 2.0)), 2.0);
                double a = 2.0 * System.Math.Atan2(Math.Sqrt(h), System.Math.Sqrt((1.0 - h)));
                // The central angle is scaled by a radius of 6378.137 km, so d is in kilometres.
                d = 6378.137 * a;
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba výpočtu Haversine formula: " + ex.Message);
                Funkce.ShowToast("Chyba výpočtu Haversine formula: " + ex.Message);
            }
            return d;
        }
        public static double GPS_vzdalenost_vypocet_haversine_v2(double zem_sirka_1, double zem_delka_1, double zem_sirka_2, double zem_delka_2)
        {
            //https://stackoverflow.com/questions/365826/calculate-distance-between-2-gps-coordinates
            double rozdil_zem_sirka, rozdil_zem_delka, pom1, pom2;
            // Unlike the first method, a failure here returns 0, which cannot be told apart from
            // two identical points.
            double delka = 0;
            try
            {
                // 4·atan(1) equals pi.
                double m_pi = 4 * Math.Atan(1);       // Pi
                zem_sirka_1 = zem_sirka_1 * m_pi / 180; // Převedení zeměpisné šířky na radiány
                zem_sirka_2 = zem_sirka_2 * m_pi / 180;
                zem_delka_1 = zem_delka_1 * m_pi / 180; // Převedení zeměpisné délky na radiány
                zem_delka_2 = zem_delka_2 * m_pi / 180;
                // výpočet
                rozdil_zem_sirka = Math.Abs(zem_sirka_2 - zem_sirka_1);
                rozdil_zem_delka = Math.Abs(zem_delka_2 - zem_delka_1);
                pom1 = Math.Pow(Math.Sin(rozdil_zem_sirka / 2), 2) + Math.Cos(zem_sirka_1) * Math.Cos(zem_sirka_2) * Math.Pow(Math.Sin(rozdil_zem_delka / 2), 2);
                pom2 = 2 * Math.Atan2(Math.Sqrt(pom1), Math.Sqrt(1.0 - pom1));
                delka = 6378.137 * pom2;
                // vrátit délku v km
                
            }
            catch (Exception ex)
            {
                Funkce.ErrorLogZapisZaznam(1, "Chyba výpočtu Haversine v2 formula: " + ex.Message);
                Funkce.ShowToast("Chyba výpočtu Haversine v2 formula: " + ex.Message);
            }
            return delka;
        }
    }

}
