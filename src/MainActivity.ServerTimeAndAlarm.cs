using System;
using System.Net.NetworkInformation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Widget;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using System.Timers;
using System.Threading;

namespace Spedice
{
	public partial class MainActivity : FragmentActivity
	{
		// Požádá server o čas a vyhodnotí pokud je čas serveru výrazně nastaven odlišně od času zařízení, na zařízení zobrazí hlášku
		void kontrola_datum_casu_serveru()
		{
			//Request time data from pool.ntp.org
			byte[] ntpData = new byte[48]; //RFC 2030
			ntpData[0] = 0x1B; //LeapIndicator = 0 (no warning), VersionNum = 3 (IPv4 only), Mode = 3 (Client Mode)
			System.Net.IPAddress[] addresses = System.Net.Dns.GetHostAddresses("pool.ntp.org");
			// Only the first resolved address is queried; an empty result throws here before any
			// socket is opened.
			var ipEndPoint = new System.Net.IPEndPoint(addresses[0], 123);
			// The InterNetwork family means the first address has to be IPv4 for Connect to
			// succeed.
			using (var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp))
			{
				socket.Connect(ipEndPoint);
				socket.Send(ntpData);
				// The reply overwrites the request buffer, so offsets 40 and 44 below read the
				// server's fields; Receive gives up with an exception if no reply arrives in time.
				socket.ReceiveTimeout = 3000;
				socket.Receive(ntpData);
			}

			//Offset to get to the "Transmit Timestamp" field (time at which the reply
			//departed the server for the client, in 64-bit timestamp format."
			const byte serverReplyTime = 40;
			// The fraction is the next 32 bits, so it starts 4 bytes after the seconds field.
			const byte serverReplyTimeF = serverReplyTime + 4;

			//Get the seconds part
			ulong intPart = System.BitConverter.ToUInt32(ntpData, serverReplyTime);
			ulong fractPart = System.BitConverter.ToUInt32(ntpData, serverReplyTimeF);

			//Convert From big-endian to little-endian
			intPart = SwapEndianness(intPart);
			// The fraction counts units of 1/2^32 s, so (fractPart * 1000) / 0x100000000 gives
			// milliseconds; 0x80000000 becomes 500 ms.
			fractPart = SwapEndianness(fractPart);

			//Čas v sekundách/milisekundách
			ulong milliseconds = (intPart * 1000) + (fractPart * 1000) / 0x100000000L;

			//**UTC** time
			var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

			// Converting to local time lets the server time be compared directly with DateTime.Now
			// and shown to the driver.
			DateTime datum_cas_serveru = networkDateTime.ToLocalTime();

			//Vyhodnoť pokud je čas serveru výrazně nastaven odlišně od času zařízení, na zařízení zobrazí hlášku
			if ((Math.Abs((DateTime.Now - datum_cas_serveru).TotalMinutes) > 10) || ((datum_cas_serveru - DateTime.Now).TotalMinutes > 5))
			{
				// The dialog is built on the UI thread so this method can run on a worker thread.
				RunOnUiThread(() =>
				{
					new Android.App.AlertDialog.Builder(this).SetTitle("ROZDÍLNÝ ČAS SERVERU!")
						.SetMessage("POZOR! Na zařízení je nastaven přiliš rozdílný čas od času serveru, komunikace bude chybná!" + System.Environment.NewLine + "čas serveru: " + datum_cas_serveru.ToString("G") + System.Environment.NewLine + "čas zařízení: " + DateTime.Now.ToString("G") + System.Environment.NewLine + "rozdíl minut: " + Math.Round((DateTime.Now - datum_cas_serveru).TotalMinutes).ToString() + System.Environment.NewLine + System.Environment.NewLine + "Nastavte na telefonu správný datum a čas, jinak nebudou služby programu fungovat správně!")
						.SetPositiveButton("OK", (senderAlert, args) =>
						{
							// The OK button only opens the system date settings; nothing here
							// rechecks the clock afterwards.
							Intent intent = new Intent();
							intent.SetAction(Android.Provider.Settings.ActionDateSettings);
							StartActivity(intent);
						})
						.SetCancelable(false)
						.Show();
				});

				// Chybný čas serveru, log pro info
				Funkce.ErrorLogZapisZaznam(0, "POZOR! Přiliš rozdílný datum a čas serveru!" + System.Environment.NewLine + datum_cas_serveru.ToString("G") + System.Environment.NewLine + "rozdíl minut: " + Math.Round(((DateTime.Now - datum_cas_serveru).TotalMinutes), 1));
			}
			else
			{
				// Správný čas serveru, log pro info
				Funkce.ErrorLogZapisZaznam(0, "Datum a čas serveru OK: " + datum_cas_serveru.ToString("G") + System.Environment.NewLine + "rozdíl minut: " + Math.Round(((DateTime.Now - datum_cas_serveru).TotalMinutes)));
			}
		}

		private void nezadan(object senderAlert, DialogClickEventArgs args)
		{
			Intent intent = new Intent();
			intent.SetAction(Android.Provider.Settings.ActionDateSettings);
			StartActivity(intent);
		}

		[BroadcastReceiver(Enabled = true)]
		class AlarmReceiver : BroadcastReceiver
		{
			public override void OnReceive(Context context, Intent intent)
			{
				// Errors from starting the threads are caught here; exceptions inside the threads
				// are not.
				try
				{
					if (GlobalVars.LogovatTimery) { Funkce.ErrorLogZapisZaznam(3, "Provádění BroadcastReceiver OnReceive..."); }

					// The time is stored in round-trip format so a later reader can parse it
					// exactly.
					Funkce.Shared_preferences_string_ulozit("Timestamp_PosledniAktivityProgramu", DateTime.Now.ToString("O"), context);

					// While the log is open nothing is sent, not even GPS or photos.
					if (!GlobalVars.Aktualne_mam_otevreny_log_neodesilat)
					{
						// GPS data
						new System.Threading.Thread(new System.Threading.ThreadStart(() => { Funkce.NeprovedeneAkceGPS_NactiOdesli(); })).Start();
						// Fotky
						new System.Threading.Thread(new System.Threading.ThreadStart(() => { Funkce.NeprovedeneAkceFOTO_NactiOdesli(); })).Start();

						// ErrorLog
						new System.Threading.Thread(new System.Threading.ThreadStart(() => { Funkce.Proved_webovou_akci_ErrorLog(); })).Start();

						// Goods changes are held back while a change is in progress; the other
						// uploads still start.
						if (!GlobalVars.Aktualne_menim_zbozi_neodesilat)
						{
							// GoodsChange
							new System.Threading.Thread(new System.Threading.ThreadStart(() => { Funkce.Proved_webovou_akci_GoodsChange(); })).Start();
						}

						if (GlobalVars.ZobrazovatToasty)
						{
							Funkce.ShowToast("Odesílání GPS dat AlarmReceiver...", true);
						}
					}
					else
					{
						Funkce.ErrorLogZapisZaznam(0, "NEODESÍLÁM DATA - mám otevřený log");
					}
				}
				catch (Exception ex)
				{
					Funkce.ShowToast("Chyba AlarmReceiver OnReceive!" + System.Environment.NewLine + ex.Message, false);
					Funkce.ErrorLogZapisZaznam(1, "Chyba AlarmReceiver OnReceive!" + System.Environment.NewLine + ex.Message);
				}
			}
		}
	}
}
