// Stand-in of the ČSOB mPOS payment app (package cz.ingenico.mposservice) and its card terminal:
// a bound service answering the IIngCZRemote binder calls the app makes, and the broadcasts it
// sends (terminal state, transaction end, receipts, signature check). A payment of the amount
// asked waits for the customer's card (the user approves, declines or cancels it) and an approved
// one gets a receipt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.StandIn
{
    public static class Mpos
    {
        public const string Package = "cz.ingenico.mposservice", ServiceClass = "cz.ingenico.ingpcl.services.IngCZService";
        const string Descriptor = "cz.ingenico.ingpcl.services.IIngCZRemote", Action = "cz.ingenico.ingpcl.intent.action.";

        class Trx { public int Id; public long Amount; public string VarSymbol, State = "INPROGRESS", AuthCode, TransId; }

        static readonly object sync = new object();
        static readonly Dictionary<int, Trx> trxs = new Dictionary<int, Trx>();
        static readonly Random random = new Random();
        static int nextId = 1001, batch = 1;
        static string loggedIn;   // package logged in
        static Trx open;          // payment on the terminal now

        /// <summary>The mPOS app has its merchant configuration (else Login answers -3).</summary>
        public static bool Configured { get; set; } = true;
        static bool connected = true;
        /// <summary>The Bluetooth terminal is paired and reachable; a change is broadcast to a logged-in app.</summary>
        public static bool TerminalConnected
        {
            get => connected;
            set
            {
                bool was = connected;
                connected = value;
                if (was != value && loggedIn != null) State(value ? "AVAILABLE" : "UNAVAILABLE");
            }
        }
        /// <summary>The customer pays at once (after PayDelayMs); false (default): the payment waits for Finish.</summary>
        public static bool AutoFinish { get; set; }
        /// <summary>How an automatic payment ends: APPROVED, SIGNATURE, DECLINED, CANCELLED or FAILURE.</summary>
        public static string NextResult { get; set; } = "APPROVED";
        public static int PayDelayMs { get; set; } = 1500;
        public static string TerminalId { get; set; } = "80012345";
        /// <summary>The installed mPOS app's versionName (the app compares it with the server's MPOS: version).</summary>
        public const string Version = "1.2.0";

        // The mPOS app keeps its transactions in its own data, so they outlive the Spedice app's process (and the console).
        class Saved { public int NextId, Batch, Open; public List<Trx> Trxs; }
        static readonly System.Text.Json.JsonSerializerOptions json = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };
        static string loadedFrom;
        static string StateFile => System.IO.Path.Combine(Phone.DataDir, "mpos-service.json");

        static void Load()
        {
            lock (sync)
            {
                if (loadedFrom == Phone.DataDir) return;
                loadedFrom = Phone.DataDir;
                if (!System.IO.File.Exists(StateFile)) return;
                var d = System.Text.Json.JsonSerializer.Deserialize<Saved>(System.IO.File.ReadAllText(StateFile), json);
                (nextId, batch) = (d.NextId, d.Batch);
                trxs.Clear();
                foreach (var t in d.Trxs) trxs[t.Id] = t;
                trxs.TryGetValue(d.Open, out open);
            }
        }

        static void Save()
        {
            lock (sync) System.IO.File.WriteAllText(StateFile, System.Text.Json.JsonSerializer.Serialize(
                new Saved { NextId = nextId, Batch = batch, Open = open?.Id ?? 0, Trxs = trxs.Values.ToList() }, json));
        }

        /// <summary>At boot: the phone has the mPOS app unless SPEDICE_MPOS=none (then the package installer adds it, Launcher.ConfirmInstall).</summary>
        internal static void Install()
        {
            if (System.Environment.GetEnvironmentVariable("SPEDICE_MPOS") != "none") Installed();
            var binder = new RemoteBinder();
            Phone.ExternalServices.Add(i => i.Component?.PackageName == Package && i.Component.ClassName == ServiceClass ? binder : null);
        }

        internal static void Installed() { lock (Phone.InstalledApps) Phone.InstalledApps[Package] = Version; }

        static void Broadcast(string action, params (string Key, object Value)[] extras)
        {
            var i = new Intent(Action + action);
            foreach (var (k, v) in extras) { if (v is int n) i.PutExtra(k, n); else i.PutExtra(k, v?.ToString()); }
            Phone.SendBroadcast(i, Android.App.Result.Ok);
        }

        static void State(string state) => Broadcast("TERM_STATE_CHANGED", ("state", state));

        static int Status() { lock (sync) return loggedIn == null ? -1 : !TerminalConnected ? 0 : open != null ? 2 : 1; }

        static int Login(string pkg, string token)
        {
            if (!Configured) return -3;
            lock (sync) { if (loggedIn != null && loggedIn != pkg) return -1; loggedIn = pkg; }
            if (TerminalConnected) Task.Delay(2000).ContinueWith(_ => State("AVAILABLE"));   // the terminal connects over Bluetooth
            return 0;
        }

        static int Logout(string pkg) { lock (sync) { if (loggedIn != pkg) return -1; loggedIn = null; return 0; } }

        static int PayInvoice(string pkg, string amount, string currency, string varSymbol)
        {
            if (string.IsNullOrEmpty(varSymbol) || !varSymbol.All(char.IsDigit) || varSymbol.Length > 10) return -7;
            Trx t;
            lock (sync)
            {
                if (loggedIn != pkg || !TerminalConnected) return -1;
                if (open != null || !long.TryParse(amount, out long a) || a <= 0 || currency != "CZK") return -2;
                open = t = new Trx { Id = nextId++, Amount = a, VarSymbol = varSymbol };
                trxs[t.Id] = t;
            }
            Phone.Print($"[mPOS terminal] payment {Money(t.Amount)} CZK, VS {varSymbol}: present the card");
            Task.Delay(200).ContinueWith(_ =>
            {
                State("BUSY");
                if (AutoFinish) Task.Delay(PayDelayMs).ContinueWith(__ => Finish(NextResult));
            });
            return t.Id;
        }

        /// <summary>The customer finishes the payment on the terminal: APPROVED, SIGNATURE (approved, the driver
        /// checks the signature), DECLINED, CANCELLED or FAILURE. False: no payment waits for the card.</summary>
        public static bool Finish(string result)
        {
            Trx t;
            Load();
            lock (sync)
            {
                t = open;
                if (t == null || t.State == "SIGNATURE") return false;
                if (result == "SIGNATURE") t.State = result; else open = null;
            }
            Save();
            if (result == "SIGNATURE") Broadcast("DO_VERIFY_SIGNATURE", ("trxId", t.Id)); else End(t, result);
            return true;
        }

        static void End(Trx t, string result)
        {
            bool ok = result.StartsWith("APPROVED");
            if (ok) { t.AuthCode = random.Next(100000, 999999).ToString(); t.TransId = DateTime.Now.ToString("yyMMddHHmmss") + t.Id; }
            t.State = result == "FAILURE" ? "INPROGRESS" : ok ? "APPROVED" : result;
            Phone.Print($"[mPOS terminal] transaction {t.Id}: {result}");
            Save();
            Broadcast("TRANSACTION_END", ("trxId", t.Id), ("result", result), ("transId", t.TransId ?? "null"),
                ("authCode", t.AuthCode ?? "null"), ("batch", batch.ToString()), ("termId", TerminalId));
            if (ok) foreach (var type in new[] { "MERCHANT", "CUSTOMER" }) Broadcast("DO_PRINT_RCPT", ("type", type), ("content", Receipt(t, type)));
            State(result == "FAILURE" ? "FAILURE" : "AVAILABLE");
        }

        static string Money(long hundredths) => (hundredths / 100m).ToString("#,##0.00", new CultureInfo("cs-CZ"));

        static string Receipt(Trx t, string type) => new StringBuilder()
            .AppendLine("ČSOB mPOS").AppendLine("TID: " + TerminalId).AppendLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"))
            .AppendLine("PRODEJ").AppendLine("Částka: " + Money(t.Amount) + " CZK").AppendLine("VS: " + t.VarSymbol)
            .AppendLine("Transakce: " + t.Id).AppendLine("Autorizační kód: " + t.AuthCode).AppendLine("SCHVÁLENO")
            .Append(type == "CUSTOMER" ? "Kopie pro zákazníka" : "Kopie pro obchodníka").ToString();

        static string PayState(string pkg, int id)
        {
            lock (sync)
            {
                if (loggedIn != pkg) return null;
                if (!trxs.TryGetValue(id, out var t)) return "";
                return t.State == "APPROVED" ? $"APPROVED|AUTHCODE={t.AuthCode}|TRANSID={t.Id}|" : (t.State == "SIGNATURE" ? "INPROGRESS" : t.State) + "|";
            }
        }

        static int CallRLM(string pkg)
        {
            Trx last;
            lock (sync)
            {
                if (loggedIn != pkg) return -1;
                if (open != null) return -3;
                last = trxs.Values.OrderBy(x => x.Id).LastOrDefault();
            }
            // The terminal shows the last transaction again; the driver cancels it with the red key.
            if (last != null && last.State != "APPROVED") Task.Delay(PayDelayMs).ContinueWith(_ => End(last, "DECLINED"));
            return 0;
        }

        static int VerifySgn(string pkg, int id, bool verified)
        {
            Trx t;
            lock (sync)
            {
                if (loggedIn != pkg) return -1;
                if (open == null || open.Id != id || open.State != "SIGNATURE") return -4;
                t = open;
                open = null;
            }
            Task.Delay(300).ContinueWith(_ => End(t, verified ? "APPROVED" : "APPROVED_SGN_FAIL"));
            return 0;
        }

        static string DoClosure(string pkg)
        {
            lock (sync)
            {
                if (loggedIn != pkg || !TerminalConnected) return null;
                long sum = trxs.Values.Where(x => x.State == "APPROVED").Sum(x => x.Amount);
                var r = $"BATCHNUM={batch}|SUMPOS={sum}|SUMHOST={sum}|CZK={sum}|";
                foreach (var k in trxs.Where(x => x.Value.State != "INPROGRESS").Select(x => x.Key).ToList()) trxs.Remove(k);
                batch++;
                Phone.Print("[mPOS terminal] closing: " + r);
                return r;
            }
        }

        /// <summary>What the terminal shows on the screen print while a payment waits for the customer.</summary>
        public static void Describe(StringBuilder sb)
        {
            Load();
            var t = open;
            if (!connected) sb.AppendLine("[mPOS terminal] off");
            if (t != null) sb.AppendLine($"[mPOS terminal] payment {t.Id}: {Money(t.Amount)} CZK, VS {t.VarSymbol} " + (t.State == "SIGNATURE" ? "(customer signed: check the signature)" : "(card: approve, sign, decline or cancel)"));
        }

        /// <summary>The service's binder: reads the parcel the app's IIngCZRemote proxy writes.</summary>
        sealed class RemoteBinder : Binder
        {
            protected override bool OnTransact(int code, Parcel data, Parcel reply, int flags)
            {
                Load();
                if (code == InterfaceTransaction) { reply.WriteString(Descriptor); return true; }
                if (code < 1 || code > 13 || code == 4 || code == 5 || code == 9 || code == 11 || code == 12) return false;
                data.EnforceInterface(Descriptor);
                string pkg = data.ReadString();
                object r = code switch
                {
                    1 => Login(pkg, data.ReadString()),
                    2 => Status(),
                    3 => Logout(pkg),
                    6 => CallRLM(pkg),
                    7 => VerifySgn(pkg, data.ReadInt(), data.ReadInt() != 0),
                    8 => PayState(pkg, data.ReadInt()),
                    10 => PayInvoice(pkg, data.ReadString(), data.ReadString(), data.ReadString()),
                    _ => DoClosure(pkg),
                };
                Save();
                reply.WriteNoException();
                if (r is int i) reply.WriteInt(i); else reply.WriteString((string)r);
                return true;
            }
        }
    }
}
