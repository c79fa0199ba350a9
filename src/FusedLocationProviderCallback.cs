/*
 * Receives fused location updates and turns several raw fixes into one smoothed position in
 * GlobalVars.GpsCurrentLocation. OnLocationResult collects every non-null fix that is not at 0,0
 * across callbacks. Once both the callback count and the number of collected fixes reach
 * GlobalVars.GPS_prumejruj_pocet_poloh, it drops the least accurate fixes, takes the median
 * longitude, latitude and speed, and calls the service's GpsAkce on a worker thread. The collected
 * fixes, the log text and the counter persist between callbacks and are reset only after an
 * estimate succeeds. GlobalVars.Gps_probiha_vypocet blocks a new estimate while it is true.
 */
using Android.Gms.Location;
using System;
using Android.Locations;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Support.V4.Content;
using Android;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Content.PM;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Spedice
{
    //GPS location
    public class FusedLocationProviderCallback : LocationCallback
    {
        /// <summary>
        /// Service whose GpsAkce is called after each estimate.
        /// </summary>
        readonly SluzbaKontrolaSpedice activity;

        /// <summary>
        /// Counts callbacks that delivered at least one location, not individual fixes.
        /// </summary>
        private int i = 0;
        private List<Android.Locations.Location> list_GPS_trida_seradit = new List<Android.Locations.Location>();
        private string gps_data_seradit = "";

        public FusedLocationProviderCallback(SluzbaKontrolaSpedice activity)
        { this.activity = activity; }

        public override void OnLocationAvailability(LocationAvailability locationAvailability)
        {
            Funkce.ErrorLogZapisZaznam(0, "FusedLocationProviderSample IsLocationAvailable: " + locationAvailability.IsLocationAvailable.ToString());
            // Unavailability is always logged; the toast appears only when timer logging is
            // enabled.
            if (locationAvailability.IsLocationAvailable == false)
            {
                Funkce.ErrorLogZapisZaznam(0, "POZOR! GPS POLOHU NENÍ MOŽNÉ ZÍSKÁVAT AUTOMATICKY!" + Environment.NewLine + "FusedLocationProviderSample IsLocationAvailable je false - nemá k dispozici požadované výsledky umístění!");
                if(GlobalVars.LogovatTimery == true) Funkce.ShowToast("POZOR! GPS POLOHU NENÍ MOŽNÉ ZÍSKÁVAT AUTOMATICKY!" + Environment.NewLine + "FusedLocationProviderSample IsLocationAvailable je false - nemá k dispozici požadované výsledky umístění!");
            }
            else
            {
                //OK
                if (GlobalVars.LogovatTimery) Funkce.ShowToast("OK FusedLocationProviderSample IsLocationAvailable = True");
            }
        }

        public override void OnLocationResult(LocationResult result)
        {
            
            try
            {
                if(result != null && result.Locations.Any())
                {
                    i++;
                    //result obsahuje GPS polohy ve stejný časový interval max 5
                    foreach (var location in result.Locations)
                    {
                        if (location != null)
                        {
                            // A fix at exactly 0,0 is treated as invalid and dropped; a fix with
                            // only one coordinate at zero is kept.
                            if (location.Longitude !=0 || location.Latitude != 0)
                            {
                                //není GPS 0.0 0.0
                                list_GPS_trida_seradit.Add(location);
                                gps_data_seradit = gps_data_seradit + "GPS " + i.ToString() + " ACC " + location.Accuracy.ToString() + " LNG " + location.Longitude.ToString() + " LAT " + location.Latitude.ToString() + Environment.NewLine;
                            }
                        }
                    }
                    // Both conditions must hold. For example, with a threshold of 5, if five
                    // callbacks delivered only three valid fixes, collection continues until the
                    // list holds five.
                    if (i >= GlobalVars.GPS_prumejruj_pocet_poloh && list_GPS_trida_seradit.Count() >= GlobalVars.GPS_prumejruj_pocet_poloh)
                    {
                        try
                        {
                            // While the flag is true, new fixes keep accumulating and no estimate
                            // is made; in this method the flag is set back to false only in the
                            // catch below.
                            if (GlobalVars.Gps_probiha_vypocet == false)
                            {
                                //Z pole poloh vynechat záznamy s rozdílem přesnosti více než 20m
                                GlobalVars.Gps_probiha_vypocet = true;

                                // Sorted by accuracy in ascending order, the worst fixes are
                                // dropped from the end while the spread exceeds 20, stopping at
                                // three fixes or fewer. For example, with accuracies 5, 8, 12, 30,
                                // 40: 40 is dropped (spread 35), then 30 (spread 25), which leaves
                                // three fixes and ends the loop.
                                list_GPS_trida_seradit = list_GPS_trida_seradit.OrderBy(x => x.Accuracy).ToList();

                                while ((list_GPS_trida_seradit.Last().Accuracy - list_GPS_trida_seradit.First().Accuracy) > 20)
                                {
                                    list_GPS_trida_seradit.RemoveAt(list_GPS_trida_seradit.Count() - 1);
                                    if (list_GPS_trida_seradit.Count <= 3)
                                    {
                                        break;
                                    }
                                }
                                //seřadit Long
                                list_GPS_trida_seradit = list_GPS_trida_seradit.OrderBy(x => x.Longitude).ToList();
                                // Count / 2 picks the middle element: index 2 of 5, or index 2
                                // (the upper middle) of 4. The chosen Location object itself
                                // becomes the current location. Its latitude and speed are then
                                // overwritten with their own medians, so the result can combine
                                // values from different fixes.
                                GlobalVars.GpsCurrentLocation = list_GPS_trida_seradit[(list_GPS_trida_seradit.Count()) / 2];

                                //seřadit Lat
                                list_GPS_trida_seradit = list_GPS_trida_seradit.OrderBy(x => x.Latitude).ToList();
                                GlobalVars.GpsCurrentLocation.Latitude = list_GPS_trida_seradit[(list_GPS_trida_seradit.Count()) / 2].Latitude;

                                //seřadit Speed
                                list_GPS_trida_seradit = list_GPS_trida_seradit.OrderBy(x => x.Speed).ToList();
                                GlobalVars.GpsCurrentLocation.Speed = list_GPS_trida_seradit[(list_GPS_trida_seradit.Count()) / 2].Speed;

                                if (GlobalVars.LogovatTimery)
                                {
                                    Funkce.ErrorLogZapisZaznam(0, "GPS data ke zpracování:" + Environment.NewLine + gps_data_seradit);
                                }

                                // GpsAkce runs on a worker thread, so this callback returns
                                // without waiting for it.
                                if (GlobalVars.GpsCurrentLocation != null)
                                {
                                    Task.Run(() =>
                                    {
                                        //jdem zpracovat polohu
                                        //vlákno-nemrazit aplikaci při čtení polohy - nová metoda vyhodnotí polohu a zavolá ošetřovací metody pro 1km 5km a 20km
                                        activity.GpsAkce();
                                    });
                                }
                                //Reset GPS hodnot
                                list_GPS_trida_seradit.Clear();
                                gps_data_seradit = "";
                                i = 0;
                            }

                        }
                        catch (Exception ex)
                        {
                            Funkce.ErrorLogZapisZaznam(1, "Chyba GPS OnLocationResult: " + ex.Message);
                            Funkce.ShowToast("Chyba GPS OnLocationResult: " + ex.Message);
                            // A failure clears the flag so a later callback can try again; the
                            // collected fixes are kept.
                            GlobalVars.Gps_probiha_vypocet = false;
                        }
                    }
                }
                else
                {
                    //není poloha 
                    Funkce.ShowToast("GPS poloha obdržena prázdná!");
                    Funkce.ErrorLogZapisZaznam(1, "GPS poloha obdržena prázdná - location NULL!");
                }
            }
            catch (Exception ex)
            {
                Funkce.ShowToast("CHYBA při vrácení GPS polohy!" + System.Environment.NewLine + ex.Message);
                Funkce.ErrorLogZapisZaznam(1, "CHYBA při vrácení GPS polohy OnLocationResult!" + System.Environment.NewLine + ex.Message);
            }
          
        }
    }
}
