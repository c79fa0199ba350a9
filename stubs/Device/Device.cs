// The start: the phone's part of the work. Launches the app's launcher activity and passes on
// what the user does, one command a line; after each it returns the screen. The console
// (Program.cs) and the tests drive the app through this class.
using System.Text;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Spedice.Device
{
    public static class Phone2User
    {
        public const string Help =
            "screen | menu | tap ID | longtap ID | type ID TEXT | enter ID | row ID N | longrow ID N | select ID N\n" +
            "choose MENU-ITEM | popup ITEM | press positive|negative|neutral|BUTTON-TEXT | back | home\n" +
            "scan CODE | cancelscan | gps LAT LON [ACCURACY [SPEED-M/S [ALTITUDE]]] | clock MINUTES-AHEAD | killservice | gpsoff | gpson | network wifi|mobile|none | photo | gallery [PATH] | cancelphoto\n" +
            "date YYYY-MM-DD | marker TITLE | terminal APPROVED|SIGNATURE|DECLINED|CANCELLED|FAILURE|OFFLINE|ONLINE | install | battery allow|deny | wait SECONDS | quit";

        /// <summary>Starts the app from the launcher icon and returns the first screen.</summary>
        public static string Start()
        {
            Phone.AppAssembly = typeof(MainActivity).Assembly;
            Phone.Launch();
            return Phone.Screen();
        }

        /// <summary>The view with this id name: in the top dialog first, then in the activity.</summary>
        public static View Find(string idName)
        {
            int id = Phone.ResourceId("id", idName);
            return Phone.Invoke(() =>
            {
                var open = Phone.VisibleDialogs;
                for (int i = open.Count - 1; i >= 0; i--)
                {
                    var v = open[i].Window.DecorView.FindViewById(id);
                    if (v != null) return v;
                }
                return Phone.CurrentActivity?.Window.DecorView.FindViewById(id);
            }) ?? throw new ArgumentException("no view " + idName + " on the screen");
        }

        static void On<T>(string idName, Action<T> act) where T : View
        {
            var v = Find(idName) as T ?? throw new ArgumentException(idName + " is not a " + typeof(T).Name);
            Phone.UserInteraction();
            Phone.Invoke(() => act(v));
        }

        /// <summary>Does one command; returns the screen after it (or the message why it could not).</summary>
        public static string Do(string line)
        {
            var w = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return "";
            string a1 = w.Length > 1 ? w[1] : null, rest = w.Length > 2 ? w[2] : null;
            try
            {
                switch (w[0])
                {
                    case "screen": break;
                    case "menu": Phone.WaitIdle(); return Phone.Screen(true);
                    case "tap": On<View>(a1, v => { if (!v.PerformClick()) throw new ArgumentException(a1 + " cannot be tapped now"); }); break;
                    case "longtap": On<View>(a1, v => v.PerformLongClick()); break;
                    case "type": // key by key, as a keyboard types (each key is one TextChanged)
                        On<TextView>(a1, v => { if (v.Text.Length > 0) v.Text = ""; for (int i = 1; i <= (rest ?? "").Length; i++) v.Text = rest.Substring(0, i); });
                        break;
                    case "enter": On<TextView>(a1, v => v.OnEditorAction(Android.Views.InputMethods.ImeAction.Done)); break;
                    case "row": On<AdapterView>(a1, v => v.PerformItemClick(int.Parse(rest))); break;
                    case "longrow": On<AdapterView>(a1, v => v.PerformItemLongClick(int.Parse(rest))); break;
                    case "select": On<Spinner>(a1, v => v.SetSelection(int.Parse(rest))); break;
                    case "choose": Phone.ChooseMenuItem(a1); break;
                    case "popup":
                        Phone.Invoke(() => { if (PopupMenu.Current?.Choose(a1) != true) throw new ArgumentException("no popup item " + a1); });
                        break;
                    case "press":
                        string which = line.Trim().Substring(6);
                        Phone.Invoke(() =>
                        {
                            (Phone.VisibleDialogs.LastOrDefault() ?? throw new ArgumentException("no dialog open")).Press(which);
                        });
                        break;
                    case "back": if (!Devices.CancelCameraScan() && !Devices.CancelPicture() && !Devices.AnswerBatteryRequest(false)) Phone.Back(); break;
                    case "home": Phone.Home(); break;
                    case "scan": if (Devices.Scan(line.Trim().Substring(5)) == null) throw new ArgumentException("nothing is scanning"); break;
                    case "cancelscan": Devices.CancelCameraScan(); break;
                    case "gps":
                        var g = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Num).Concat(new double[] { 5, 0, 0 }).ToArray();
                        Devices.GiveLocation(Num(a1), g[0], (float)g[1], (float)g[2], g[3]);
                        break;
                    case "clock": Devices.ClockError = TimeSpan.FromMinutes(Num(a1)); break;
                    case "killservice": if (!Phone.KillService(typeof(SluzbaKontrolaSpedice))) throw new ArgumentException("the service is not running"); break;
                    case "gpsoff": Devices.GpsEnabled = false; break;
                    case "gpson": Devices.GpsEnabled = true; break;
                    case "network": Devices.Network = a1 == "none" ? null : Enum.Parse<Android.Net.ConnectivityType>(a1, true); break;
                    case "marker": if (!Devices.LongClickMarker(line.Trim().Substring(7))) throw new ArgumentException("no such marker on the map"); break;
                    case "terminal":
                        if (a1 is "OFFLINE" or "ONLINE") Mpos.TerminalConnected = a1 == "ONLINE";
                        else if (!Mpos.Finish(a1)) throw new ArgumentException("no payment waits for the card");
                        break;
                    case "date":
                        var day = DateTime.ParseExact(a1, "yyyy-MM-dd", null);
                        Phone.Invoke(() => (Phone.VisibleDialogs.LastOrDefault() as Android.App.DatePickerDialog
                            ?? throw new ArgumentException("no date picker open")).Picker.UpdateDate(day.Year, day.Month - 1, day.Day));
                        break;
                    case "photo": if (Devices.TakePhoto() == null) throw new ArgumentException("no camera is open"); break;
                    case "gallery":
                        if (a1 != null && !File.Exists(a1)) throw new ArgumentException("no picture " + a1);
                        if (Devices.PickPicture(a1) == null) throw new ArgumentException("no gallery is open");
                        break;
                    case "cancelphoto": Devices.CancelPicture(); break;
                    case "install": if (Launcher.ConfirmInstall() == null) throw new ArgumentException("the installer shows no APK"); break;
                    case "battery": if (!Devices.AnswerBatteryRequest(a1 == "allow")) throw new ArgumentException("no battery request is open"); break;
                    case "wait": Thread.Sleep(TimeSpan.FromSeconds(Num(a1))); break;
                    default: return "? " + Help;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is NullReferenceException || e is IndexOutOfRangeException)
            {
                Phone.WaitIdle();
                return "! " + e.Message + "\n" + Phone.Screen();
            }
            Phone.WaitIdle();
            return Phone.Screen();
        }

        static double Num(string s) => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
    }
}
