// Stand-in of the company's servers (/procedure/*.php, /software/…), of Google's geocoding, of the
// internet checks (GET / on any host) and of the NTP pool: 127.0.0.1:80, :443 and UDP :123 inside
// stubs/netns. It works on the seed (seed.json) and keeps what the app sends in its data folder.
// Options: --data DIR (state.json, received.jsonl, files/, software/), --seed FILE, --http/--https/--ntp PORT.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

SpediceServer.Build(args).Run();

public static class SpediceServer
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var cfg = builder.Configuration;
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        string netns = Environment.GetEnvironmentVariable("SPEDICE_NETNS_DIR") ?? "";
        var store = new Store(cfg["data"] ?? Path.Combine(netns, "server-data"), cfg["seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        builder.Services.AddSingleton(store);
        builder.Services.AddHostedService(sp => new Ntp(int.Parse(cfg["ntp"] ?? "123")));
        builder.WebHost.ConfigureKestrel(k =>
        {
            k.Listen(IPAddress.Loopback, int.Parse(cfg["http"] ?? "80"));
            string crt = cfg["cert"] ?? Path.Combine(netns, "server.crt"), key = cfg["key"] ?? Path.ChangeExtension(crt, ".key");
            if (File.Exists(crt))
            {
                var cert = X509Certificate2.CreateFromPemFile(crt, key);
                k.Listen(IPAddress.Loopback, int.Parse(cfg["https"] ?? "443"), o => o.UseHttps(cert));
            }
            else
            {
                Console.WriteLine("no certificate " + crt + ": https is off (run inside stubs/netns)");
            }
        });
        var app = builder.Build();

        // One line per request on the console; every form the app posts goes into received.jsonl.
        app.Use(async (c, next) =>
        {
            if (c.Request.ContentType?.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) == true)
            {
                c.Request.Form = await Multipart(c.Request);   // as the app writes it (see Multipart), which ASP.NET's reader refuses
            }
            if (c.Request.HasFormContentType)
            {
                store.Receive(c.Request.Host.Host, c.Request.Path, await c.Request.ReadFormAsync());
            }
            await next();
            Console.WriteLine($"{DateTime.Now:HH:mm:ss} {c.Request.Method} {c.Request.Host.Host}{c.Request.Path} {c.Response.StatusCode}");
        });

        // Internet checks (www.google.cz, the server roots over https and http).
        app.MapGet("/", (HttpContext c) => "OK " + c.Request.Host.Host);

        // The company's procedures: name → handler of the posted form (under the lock, data saved after); answers text, XML or JSON.
        var procedures = new Dictionary<string, Func<World, IFormCollection, string>>
        {
            ["app_login"] = Login,
            ["pda_soupiska"] = Soupiska,
            ["pda_web_komunikace_multi"] = Multi,
            ["pda_web_komunikace_goods_change"] = GoodsChange,
            ["pda_web_komunikace_err_log"] = ErrLog,
            ["pda_web_komunikace_foto"] = Photo,
            ["pda_app_foto2pobocka"] = Photo,
            ["pda_app_foto_tachometr2pobocka"] = Photo,
            ["pda_uctenka"] = Receipt,
        };
        app.MapPost("/procedure/{name}.php", async (HttpContext c, string name) =>
        {
            if (!procedures.TryGetValue(name, out var handler))
            {
                return Results.NotFound("neznama procedura " + name);
            }
            var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty;
            string answer = store.Do(w => handler(w, form), save: true);
            string type = answer.StartsWith("<?xml") ? "text/xml" : answer.StartsWith("[") ? "application/json" : "text/plain";
            return Results.Text(answer, type, Encoding.UTF8);
        });

        // The route link the app opens in the browser (r=1, s = driver's lon,lat, c = target's lon,lat): on to mapy.cz's route planner by car.
        app.MapGet("/procedure/pda_trasa2mapycz.php", (HttpContext c) =>
        {
            string from = c.Request.Query["s"], to = c.Request.Query["c"];
            bool LonLat(string p) => p?.Split(',') is { Length: 2 } xy && xy.All(v => double.TryParse(v, NumberStyles.Float, Inv, out _));
            return LonLat(from) && LonLat(to) ? Results.Redirect($"https://mapy.cz/fnc/v1/route?start={from}&end={to}&routeType=car_fast") : Results.BadRequest("chybne souradnice trasy");
        });

        // Google's geocoding, from the addresses of the shipments and depots it knows.
        app.MapMethods("/maps/api/geocode/xml", new[] { "GET", "POST" }, async (HttpContext c) =>
        {
            string address = c.Request.HasFormContentType ? (await c.Request.ReadFormAsync())["address"] : c.Request.Query["address"];
            return Results.Text(store.Do(w => Geocode(w, address ?? "")), "application/xml", Encoding.UTF8);
        });

        // Version files and installers: software/ beside the seed, copied once into the data folder, where the
        // dispatcher publishes or withdraws files (PUT/DELETE /standin/software/…). Big files go out at 10 MB/s.
        string software = Path.Combine(store.Dir, "software"), seedSoftware = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(store.SeedFile)), "software");
        if (!Directory.Exists(software) && Directory.Exists(seedSoftware))
        {
            foreach (var f in Directory.GetFiles(seedSoftware, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(software, Path.GetRelativePath(seedSoftware, f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
        }
        string Soft(string path) => Path.GetFullPath(Path.Combine(software, path)) is var f && f.StartsWith(software + "/") ? f : throw new BadHttpRequestException(path);
        app.MapGet("/software/{**path}", async (HttpContext c, string path) =>
        {
            string file = Soft(path);
            byte[] body = File.Exists(file) ? File.ReadAllBytes(file) : Installer(Path.GetDirectoryName(file), Path.GetFileName(file));
            if (body == null)
            {
                c.Response.StatusCode = 404;
                return;
            }
            c.Response.ContentType = "application/octet-stream";
            c.Response.ContentLength = body.Length;
            for (int i = 0; i < body.Length; i += 1 << 20)
            {
                await c.Response.Body.WriteAsync(body.AsMemory(i, Math.Min(1 << 20, body.Length - i)));
                if (body.Length > 1 << 20) await Task.Delay(100);
            }
        });
        app.MapPut("/standin/software/{**path}", async (HttpContext c, string path) =>
        {
            string file = Soft(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var f = File.Create(file)) await c.Request.Body.CopyToAsync(f);
            return Results.Ok();
        });
        app.MapDelete("/standin/software/{**path}", (string path) => { File.Delete(Soft(path)); return Results.Ok(); });

        // The dispatcher's desk, for tests and demos: see the state, add or remove a list's shipments.
        app.MapGet("/standin/state", () => Results.Text(store.Do(w => Store.ToJson(w)), "application/json"));
        app.MapGet("/standin/received", () => Results.Text(store.ReadReceived(), "text/plain"));
        app.MapGet("/standin/files/{name}", (string name) => Path.Combine(store.Dir, "files", Path.GetFileName(name)) is var f && File.Exists(f)
            ? Results.Bytes(File.ReadAllBytes(f), name.EndsWith(".jpg") ? "image/jpeg" : "application/octet-stream") : Results.NotFound());
        app.MapPost("/standin/lists/{depot}/{pd}/{month:int}/{number:int}/shipments", async (HttpContext c, string depot, string pd, int month, int number) =>
        {
            var shipment = (JsonObject)JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync());
            return store.Do<IResult>(w =>
            {
                var list = w.FindList(DateTime.Now.Year, depot, pd, month, number);
                if (list == null)
                {
                    return Results.NotFound();
                }
                list.Shipments.RemoveAll(s => Str(s["SHIPMENT_NUM"]) == Str(shipment["SHIPMENT_NUM"]));
                list.Shipments.Add(shipment);
                return Results.Ok(list.Shipments.Count);
            }, save: true);
        });
        app.MapDelete("/standin/lists/{depot}/{pd}/{month:int}/{number:int}/shipments/{num}", (string depot, string pd, int month, int number, string num) =>
            store.Do<IResult>(w => w.FindList(DateTime.Now.Year, depot, pd, month, number)?.Shipments.RemoveAll(s => Str(s["SHIPMENT_NUM"]) == num) > 0 ? Results.Ok() : Results.NotFound(), save: true));
        return app;
    }

    // POST /procedure/app_login.php: user, pwd (encrypted as the app encrypts), ver, kod_pobocky, typ_spojeni.
    static string Login(World w, IFormCollection f)
    {
        string user = Crypt(f["user"], false), pwd = Crypt(f["pwd"], false);
        var d = w.Drivers.FirstOrDefault(x => user != "" && string.Equals(x.User, user, StringComparison.OrdinalIgnoreCase) && x.Password == pwd);
        var a = new JsonObject();
        if (d == null)
        {
            a["CHYBA_CISLO"] = "1";
            a["CHYBA"] = "CHYBA LOGIN - chybné jméno nebo heslo";
        }
        else if (int.TryParse(f["ver"], out int ver) && ver < w.MinVersion)
        {
            a["CHYBA_CISLO"] = "2";
            a["CHYBA"] = $"Verze programu {ver} již není podporována, nejnižší podporovaná verze je {w.MinVersion}.";
        }
        else
        {
            var dep = w.Depot(d.Depot);
            a["CHYBA_CISLO"] = "0";
            a["JMENO"] = Crypt(d.FirstName, true);
            a["PRIJMENI"] = Crypt(d.LastName, true);
            a["ID_POBOCKA"] = dep.Id.ToString();
            a["GLOBALNI_ID_UZIVATEL"] = d.Id.ToString();
            a["VELRALOR_KOD_POBOCKY"] = dep.Code;
            a["VELRALOR_KOD_POBOCKY_POZADOVANY"] = (string)f["kod_pobocky"] ?? "";
            a["GEOCODE_LAT"] = dep.Lat.ToString(Inv);
            a["GEOCODE_LNG"] = dep.Lng.ToString(Inv);
            a["SERVER_DATETIME"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Inv);
        }
        return new JsonArray(a).ToJsonString(Store.Line);
    }

    // POST /procedure/pda_soupiska.php: rok, pobocka (depot code), typ_pd ("D", or "D^COUNT" for the count), mesic, cislo.
    static string Soupiska(World w, IFormCollection f)
    {
        string pd = f["typ_pd"].ToString();
        bool count = pd.EndsWith("^COUNT");
        var list = w.FindList(Int(f["rok"]), f["pobocka"], count ? pd[..^6] : pd, Int(f["mesic"]), Int(f["cislo"]));
        if (count)
        {
            // count ^ checksum (sum of ZASILKA) ^ cash (sum of rounded DOBIRKA and PREPRAVNE), as the app sums its list
            var s = list?.Shipments ?? new();
            return $"{s.Count}^{s.Sum(z => Int(Str(z["ZASILKA"])))}^{s.Sum(z => Math.Round(Num(z["DOBIRKA"])) + Math.Round(Num(z["PREPRAVNE"]))).ToString(Inv)}";
        }
        var root = new XElement("PDA_DATA_TRANSPORT");
        if (list != null)
        {
            var dep = w.Depot(list.Depot);
            var driver = w.Drivers.FirstOrDefault(x => x.User == list.Driver);
            root.Add(new XElement("TRANSPORT",
                new XElement("DATUM_P", list.CurDate().ToString("yyyy-MM-ddTHH:mm:ss", Inv)),
                new XElement("NAZEV", list.Carrier ?? ""),
                new XElement("RIDIC_KONTAKT", driver == null ? "" : driver.FirstName + " " + driver.LastName),
                new XElement("RIDIC_TELEFON", driver?.Phone ?? ""),
                new XElement("SPZ", list.Plate ?? ""),
                new XElement("TRANSPORT_NUM", list.TransportNum ?? $"{dep.Code}{list.CurYear()}{list.Pd}{list.CurMonth():00}{list.Number:000}"),
                new XElement("STATUS", list.Status ?? ""),
                new XElement("FOTIT_TACHOMETR", list.PhotoOdometer ? "T" : "F")));
            root.Add(new XElement("SHIPMENTS", list.Shipments.Select(z => Shipment(dep, list, z))));
        }
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + root;
    }

    // POST /procedure/pda_web_komunikace_multi.php: hlavicka "depot/PD/month/number^year^branch^device^", data = records
    // "typ^code^d.M.yyyy H:mm:ss^lon^lat^km^alt^speed^[next date]^accuracy^driver^auth^$". Outcomes 2-12 go onto the shipment
    // whose SHIPMENT_NUM starts the code (the app adds item, centres and year); other types (GPS point 1, payments…) are
    // only kept (received.jsonl). Answers "1^<ok>^<bad>".
    static string Multi(World w, IFormCollection f)
    {
        string[] h = f["hlavicka"].ToString().Split('^'), s = h[0].Split('/');
        var list = s.Length == 4 && h.Length > 1 ? w.FindList(Int(h[1]), s[0], s[1], Int(s[2]), Int(s[3])) : null;
        int ok = 0, bad = 0;
        foreach (string rec in f["data"].ToString().Split('$', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            string[] r = rec.Split('^');
            int typ = r.Length >= 11 ? Int(r[0]) : 0;
            var z = typ is >= 2 and <= 12 ? list?.Shipments.Where(x => Str(x["SHIPMENT_NUM"]) != "" && r[1].StartsWith(Str(x["SHIPMENT_NUM"])))
                .MaxBy(x => Str(x["SHIPMENT_NUM"]).Length) : null;
            if (typ <= 0 || typ is >= 2 and <= 12 && z == null)
            {
                bad++;
                continue;
            }
            ok++;
            if (typ == 1)
            {
                w.Gps.Add(new GpsPoint { Driver = r[10], List = h[0], Year = h.Length > 1 ? Int(h[1]) : 0, Time = r[2], Lon = Num(r[3]), Lat = Num(r[4]),
                    Km = Num(r[5]), Altitude = Num(r[6]), Speed = Num(r[7]), Accuracy = Num(r[9]) });
            }
            if (z != null)
            {
                z["TYP_AKCE"] = typ;
                z["AKCE_CAS"] = r[2];
                z["AKCE_GPS"] = r[4] + " " + r[3];
                z["AKCE_RIDIC"] = r[10];
                z["DALSI_DODANI"] = r[8];
            }
        }
        return $"1^{ok}^{bad}";
    }

    // POST /procedure/pda_web_komunikace_err_log.php: hlavicka "depot^driver id", parametry = records "Typ^VerzeCislo^d.M.yyyy H:m:s^Popis$".
    // Kept in the driver's error log; answers "1^<count>^", or "0^<why>^" for an unknown depot or driver (the app then sends them again).
    static string ErrLog(World w, IFormCollection f)
    {
        string[] h = f["hlavicka"].ToString().Split('^');
        if (h.Length < 2 || !w.Depots.Any(d => d.Code == h[0]) || !w.Drivers.Any(d => d.Id.ToString() == h[1]))
        {
            return $"0^neznamy ridic {f["hlavicka"]}^";
        }
        var recs = f["parametry"].ToString().Split('$', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split('^', 4)).Where(r => r.Length == 4).ToList();
        w.ErrorLog.AddRange(recs.Select(r => new LogRecord { Depot = h[0], Driver = h[1], Typ = Int(r[0]), Version = Int(r[1]), Time = r[2], Text = r[3] }));
        return $"1^{recs.Count}^";
    }

    // POST /procedure/pda_web_komunikace_goods_change.php: parametry = records "Rok^Pobocka^Zasilka_cislo^Shipment_num^Centre_origin^
    // SoupiskaPD^SoupiskaMesic^SoupiskaCislo^Rank^Kusy^Baleni^Hmotnost^Objem^Delka^Sirka^Vyska^IdGlobalRidice^StrediskoZmena^d.M.yyyy H:m:s$"
    // (decimal commas; -1 or "" = unchanged). Each goes onto the goods line RANK of the shipment SHIPMENT_NUM of that year and branch
    // (the list's TOTAL_* follow from the goods); a change of a shipment no list holds is only kept (received.jsonl). Answers "1^<applied>^<kept>".
    static string GoodsChange(World w, IFormCollection f)
    {
        int ok = 0, kept = 0;
        foreach (string rec in f["parametry"].ToString().Split('$', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            string[] r = rec.Split('^');
            if (r.Length < 19 || !long.TryParse(r[3], out long num) || num <= 0)
            {
                return $"0^chybny zaznam {rec}^";
            }
            var goods = w.Lists.Where(l => l.CurYear() == Int(r[0]) && w.Depot(l.Depot).Id == Int(r[1])).SelectMany(l => l.Shipments)
                .Where(z => Str(z["SHIPMENT_NUM"]) == r[3]).SelectMany(z => (z["ZBOZI"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                .Where(g => Str(g["RANK"]) == r[8]).ToList();
            foreach (var g in goods)
            {
                string[] keys = { "KUSY", "BALENI", "HMOTNOST", "OBJEM", "DELKA", "SIRKA", "VYSKA" };
                for (int i = 0; i < keys.Length; i++)
                {
                    string v = r[9 + i].Trim();
                    if (i == 1 ? v != "" : Num(v) >= 0)
                    {
                        g[keys[i]] = i == 1 ? v : i == 0 ? Int(v) : Num(v);
                    }
                }
                g["ZMENA_RIDIC"] = r[16];
                g["ZMENA_CAS"] = r[18];
            }
            if (goods.Count > 0) ok++; else kept++;
        }
        return ok + kept == 0 ? "0^zadna zmena^" : $"1^{ok}^{kept}";
    }

    // POST (multipart) /procedure/pda_web_komunikace_foto.php (typ_akce 100 photo, 110 delivery note: shipment_num, rok, pobocka),
    // pda_app_foto2pobocka.php (120 photo without a list) and pda_app_foto_tachometr2pobocka.php (130 odometer: soupiska "PD/month/number"),
    // all with kod_strediska, ID_ridice, ID_zarizeni and the JPEG in OBRAZEK_VELRALOR_ZASILKA (kept in files/ with the fields, see Receive).
    // Answers "1^<stored name>^" or "0^<why>^".
    static string Photo(World w, IFormCollection f)
    {
        var jpeg = f.Files["OBRAZEK_VELRALOR_ZASILKA"];
        using var head = new MemoryStream();
        jpeg?.OpenReadStream().CopyTo(head);
        byte[] b = head.ToArray();
        string typ = f["typ_akce"], why = b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8 ? "chybi obrazek JPEG"
            : !w.Depots.Any(d => d.Code == f["kod_strediska"]) ? "nezname stredisko " + f["kod_strediska"]
            : !w.Drivers.Any(d => d.Id.ToString() == f["ID_ridice"]) ? "neznamy ridic " + f["ID_ridice"]
            : typ is "100" or "110" && (Int(f["rok"]) <= 0 || Int(f["pobocka"]) <= 0 || !long.TryParse(f["shipment_num"], out long n) || n <= 0) ? "chybi zasilka"
            : typ is "100" or "110" or "120" or "130" ? null : "neznamy typ_akce " + typ;
        return why == null ? $"1^{jpeg.FileName}^" : $"0^{why}^";
    }

    // POST /procedure/pda_uctenka.php: a card receipt or terminal closing (rok, pobocka_cislo, stredisko_velralor, shipment_num,
    // castka_kc, terminal_id, telefon, email, id_ridic, soupiska_*, text_uctenka, auth_code, typ_transakce), kept with its fields. Answers "OK".
    static string Receipt(World w, IFormCollection f)
    {
        if (!long.TryParse(f["shipment_num"], out long n) || n <= 0)
        {
            return "CHYBA chybi shipment_num";
        }
        var r = new JsonObject();
        foreach (var p in f)
        {
            r[p.Key] = p.Value.ToString();
        }
        w.Receipts.Add(r);
        return "OK";
    }

    // A multipart body as the app writes it: "Content-Disposition:form-data;name=…" without a space, the last boundary without
    // its closing "--". Fields become the form's values, file parts its files.
    static async Task<IFormCollection> Multipart(HttpRequest r)
    {
        var m = System.Text.RegularExpressions.Regex.Match(r.ContentType, "boundary=\"?([^\";]+)");
        using var ms = new MemoryStream();
        await r.Body.CopyToAsync(ms);
        byte[] body = ms.ToArray(), sep = Encoding.ASCII.GetBytes("--" + m.Groups[1].Value);
        var fields = new Dictionary<string, Microsoft.Extensions.Primitives.StringValues>();
        var files = new FormFileCollection();
        for (int at = IndexOf(body, sep, 0); m.Success && at >= 0;)
        {
            int start = at + sep.Length, next = IndexOf(body, sep, start), end = next < 0 ? body.Length : next;
            int split = IndexOf(body, "\r\n\r\n"u8.ToArray(), start);
            if (split > 0 && split < end)
            {
                string headers = Encoding.UTF8.GetString(body, start, split - start);
                int from = split + 4, len = Math.Max(0, end - from - (end >= 2 && body[end - 2] == '\r' && body[end - 1] == '\n' ? 2 : 0));
                string Attr(string a) => System.Text.RegularExpressions.Regex.Match(headers, a + "=\"([^\"]*)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value;
                if (headers.Contains("filename=", StringComparison.OrdinalIgnoreCase))
                {
                    files.Add(new FormFile(new MemoryStream(body, from, len), 0, len, Attr("name"), Attr("filename")));
                }
                else
                {
                    fields[Attr("name")] = Encoding.UTF8.GetString(body, from, len);
                }
            }
            at = next;
        }
        return new FormCollection(fields, files);
    }

    static int IndexOf(byte[] a, byte[] b, int from) => from > a.Length ? -1 : a.AsSpan(from).IndexOf(b) is int i && i >= 0 ? from + i : -1;

    // The fields the app wants in every SHIPMENT; those the seed leaves out are derived from the list, depot and goods.
    static readonly string[] ShipmentFields = { "ROK", "POBOCKA", "ZASILKA", "SHIPMENT_NUM", "EXTERNI_BARCODE", "CENTRE_ORIGIN", "CENTRE_FROM", "CENTRE_TO",
        "MODUL", "TOTAL_COLLI", "TOTAL_WEIGHT", "TOTAL_VOLUME", "NAME", "STREET", "POSTCODE", "CITY", "COUNTRY", "CONTACT_PER", "CONTACT_TEL", "CONTACT_EMAIL",
        "OPOSITE_NAME", "OPOSITE_STREET", "OPOSITE_POSTCODE", "OPOSITE_CITY", "OPOSITE_COUNTRY", "OPOSITE_CONTACT_PER", "OPOSITE_CONTACT_TEL",
        "DELIV_DATE", "NOTE", "DOBIRKA", "PREPRAVNE", "SVOZ_ROZVOZ", "MEMO" };

    static XElement Shipment(Depot dep, DeliveryList list, JsonObject z)
    {
        var goods = (z["ZBOZI"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
        string Sum(string k) => goods.Sum(g => Num(g[k])).ToString("0.###", Inv);
        var derived = new Dictionary<string, string>
        {
            ["ROK"] = list.CurYear().ToString(), ["POBOCKA"] = dep.Id.ToString(), ["CENTRE_ORIGIN"] = dep.Code, ["CENTRE_FROM"] = dep.Code, ["CENTRE_TO"] = dep.Code,
            ["MODUL"] = "S", ["TOTAL_COLLI"] = Sum("KUSY"), ["TOTAL_WEIGHT"] = Sum("HMOTNOST"), ["TOTAL_VOLUME"] = Sum("OBJEM"), ["COUNTRY"] = "CZ",
            ["OPOSITE_NAME"] = dep.Name, ["OPOSITE_STREET"] = dep.Street, ["OPOSITE_POSTCODE"] = dep.Postcode, ["OPOSITE_CITY"] = dep.City, ["OPOSITE_COUNTRY"] = "CZ",
            ["DELIV_DATE"] = list.CurDate().ToString("d.M.yyyy", Inv), ["DOBIRKA"] = "0", ["PREPRAVNE"] = "0", ["SVOZ_ROZVOZ"] = "R", ["MEMO"] = "0",
        };
        var x = new XElement("SHIPMENT", ShipmentFields.Select(k => new XElement(k, z.ContainsKey(k) ? Str(z[k]) : derived.GetValueOrDefault(k, ""))));
        x.Add(z.Where(p => p.Key != "ZBOZI" && !ShipmentFields.Contains(p.Key)).Select(p => new XElement(p.Key, Str(p.Value))));
        x.Add(goods.Select(g => new XElement("ZBOZI", g.Select(p => new XElement(p.Key, Str(p.Value))))));
        return x;
    }

    // Geocoding: address "street+postcode+city+country" → the coordinates of a known place (shipment, depot, seed address) there.
    static string Geocode(World w, string address)
    {
        string a = Norm(address.Replace('+', ' '));   // "+" joins the parts in the POSTed form, stands for a space in a GET query
        bool Same(string street, string postcode, string city) => Norm(street) != "" && a.StartsWith(Norm(street) + Norm(postcode) + Norm(city));
        var hit = w.Lists.SelectMany(l => l.Shipments).Where(z => Num(z["GPS_ADRESA_LAT"]) > 0 && Same(Str(z["STREET"]), Str(z["POSTCODE"]), Str(z["CITY"])))
            .Select(z => (Num(z["GPS_ADRESA_LAT"]), Num(z["GPS_ADRESA_LNG"])))
            .Concat(w.Depots.Concat<Place>(w.Addresses).Where(d => Same(d.Street, d.Postcode, d.City)).Select(d => (d.Lat, d.Lng))).FirstOrDefault();
        var r = new XElement("GeocodeResponse", new XElement("status", hit.Item1 > 0 ? "OK" : "ZERO_RESULTS"));
        if (hit.Item1 > 0)
        {
            r.Add(new XElement("result", new XElement("formatted_address", address.Replace("+", ", ")),
                new XElement("geometry", new XElement("location", new XElement("lat", hit.Item1.ToString(Inv)), new XElement("lng", hit.Item2.ToString(Inv))))));
        }
        return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + r;
    }

    // The app's login cipher (Funkce.Zasifrovat_Desifrovat_Heslo): AES-256-CBC, key SHA-256 of its key text, zero IV, Base64.
    public static string Crypt(string s, bool encrypt)
    {
        if (string.IsNullOrEmpty(s))
        {
            return "";
        }
        using var aes = Aes.Create();
        aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
        var iv = new byte[16];
        try
        {
            return encrypt ? Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(s), iv)) : Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(s), iv));
        }
        catch (Exception)
        {
            return "";
        }
    }

    static string Str(JsonNode n) => n == null ? "" : n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString();
    static double Num(JsonNode n) => double.TryParse(Str(n).Replace(',', '.'), NumberStyles.Float, Inv, out double d) ? d : 0;
    static int Int(string s) => int.TryParse(s, out int i) ? i : 0;
    static string Norm(string s) => (s ?? "").Replace(" ", "").ToUpperInvariant();

    // An installer the folder offers without holding its file: SpediceRidic<v>.apk for a version some verze*.txt
    // names, the TeamViewer add-on and the mPOS service app; the package's name padded to the size of a real one (the app rejects less).
    static byte[] Installer(string dir, string name)
    {
        var m = System.Text.RegularExpressions.Regex.Match(name, @"^SpediceRidic(\d+)\.apk$");
        bool offered = name is "TeamViewerQSAddon.apk" or "CsobMposService.apk" || m.Success && Directory.Exists(dir)
            && Directory.GetFiles(dir, "verze*.txt").Any(f => File.ReadAllText(f).Split('^')[0].Trim() == m.Groups[1].Value);
        if (!offered) return null;
        var apk = new byte[m.Success ? 10_500_000 : 1_500_000];
        Encoding.UTF8.GetBytes("PK " + name).CopyTo(apk, 0);
        return apk;
    }
}

// The data: the seed at first start, then state.json in the data folder (saved on every change).
public class World
{
    public int MinVersion;
    public List<Depot> Depots = new();
    public List<Place> Addresses = new();
    public List<Driver> Drivers = new();
    public List<DeliveryList> Lists = new();
    public List<GpsPoint> Gps = new();
    public List<LogRecord> ErrorLog = new();
    public List<JsonObject> Receipts = new();

    public Depot Depot(string code) => Depots.FirstOrDefault(d => d.Code == code) ?? new Depot { Code = code ?? "", Name = "" };
    public DeliveryList FindList(int year, string depot, string pd, int month, int number) =>
        Lists.FirstOrDefault(l => l.CurYear() == year && l.Depot == depot && l.Pd == pd && l.CurMonth() == month && l.Number == number);
}

public class Place
{
    public string Street, Postcode, City;
    public double Lat, Lng;
}

public class Depot : Place
{
    public string Code, Name;
    public int Id;
}

// A GPS point the app sent (type 1 of pda_web_komunikace_multi): driver id, list "depot/PD/month/number" of the year, as written.
public class GpsPoint
{
    public string Driver, List, Time;
    public int Year;
    public double Lat, Lon, Km, Altitude, Speed, Accuracy;
}

// A record of the app's error log (pda_web_komunikace_err_log).
public class LogRecord
{
    public string Depot, Driver, Time, Text;
    public int Typ, Version;
}

public class Driver
{
    public int Id;
    public string User, Password, FirstName, LastName, Depot, Phone;
}

// A delivery list (soupiska). Year and Month 0 mean the current ones, Date unset today 6:00; shipments use the app's XML names.
public class DeliveryList
{
    public string Depot, Pd = "D", Driver, Carrier, Plate, TransportNum, Status;
    public int Year, Month, Number;
    public bool PhotoOdometer;
    public DateTime Date;
    public List<JsonObject> Shipments = new();

    public int CurYear() => Year > 0 ? Year : DateTime.Now.Year;
    public int CurMonth() => Month > 0 ? Month : DateTime.Now.Month;
    public DateTime CurDate() => Date > DateTime.MinValue ? Date : DateTime.Today.AddHours(6);
}

public class Store
{
    public static readonly JsonSerializerOptions Json = new()
    {
        IncludeFields = true, PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };
    public static readonly JsonSerializerOptions Line = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    public readonly string Dir, SeedFile;
    readonly World world;
    readonly object gate = new();

    public Store(string dir, string seed)
    {
        Dir = Path.GetFullPath(dir);
        SeedFile = seed;
        Directory.CreateDirectory(Path.Combine(Dir, "files"));
        string state = Path.Combine(Dir, "state.json");
        Console.WriteLine("data " + Dir + (File.Exists(state) ? "" : ", new from " + seed));
        world = JsonSerializer.Deserialize<World>(File.ReadAllText(File.Exists(state) ? state : seed), Json);
        Save();
    }

    public static string ToJson(World w) => JsonSerializer.Serialize(w, Json);

    // Runs f on the data under the lock; save: the data changed.
    public T Do<T>(Func<World, T> f, bool save = false)
    {
        lock (gate)
        {
            var r = f(world);
            if (save)
            {
                Save();
            }
            return r;
        }
    }

    void Save() => File.WriteAllText(Path.Combine(Dir, "state.json"), ToJson(world));

    // Keeps a posted form: one JSON line (time, host, path, fields, file names) and its files under files/.
    public void Receive(string host, string path, IFormCollection form)
    {
        var line = new JsonObject { ["time"] = DateTime.Now.ToString("s"), ["host"] = host, ["path"] = path };
        foreach (var p in form)
        {
            line[p.Key] = p.Value.ToString();
        }
        var files = new JsonArray();
        foreach (var file in form.Files)
        {
            string name = $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Path.GetFileName(file.FileName)}{(file.FileName.Contains('.') ? "" : ".jpg")}";
            using (var fs = File.Create(Path.Combine(Dir, "files", name)))
            {
                file.CopyTo(fs);
            }
            files.Add(name);
        }
        if (files.Count > 0)
        {
            line["files"] = files;
        }
        lock (gate)
        {
            File.AppendAllText(Path.Combine(Dir, "received.jsonl"), line.ToJsonString(Line) + "\n");
        }
    }

    public string ReadReceived()
    {
        lock (gate)
        {
            string f = Path.Combine(Dir, "received.jsonl");
            return File.Exists(f) ? File.ReadAllText(f) : "";
        }
    }
}

// NTP server (RFC 5905, mode 4) answering with this machine's clock.
public class Ntp : BackgroundService
{
    readonly int port;

    public Ntp(int port) => this.port = port;

    protected override async Task ExecuteAsync(CancellationToken stop)
    {
        UdpClient udp;
        try
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        }
        catch (SocketException e)
        {
            Console.WriteLine($"no NTP on port {port}: {e.Message}");
            return;
        }
        using var _ = udp;
        while (!stop.IsCancellationRequested)
        {
            var req = await udp.ReceiveAsync(stop);
            if (req.Buffer.Length < 48)
            {
                continue;
            }
            var a = new byte[48];
            a[0] = (byte)(req.Buffer[0] & 0x38 | 4);   // LI 0, client's version, mode 4 (server)
            a[1] = 1;                                  // stratum 1 (own clock)
            a[3] = 0xEC;                               // precision
            Encoding.ASCII.GetBytes("LOCL").CopyTo(a, 12);
            Array.Copy(req.Buffer, 40, a, 24, 8);      // originate = client's transmit
            Stamp(a, 16);
            Stamp(a, 32);
            Stamp(a, 40);
            await udp.SendAsync(a, req.RemoteEndPoint, stop);
        }
    }

    static void Stamp(byte[] a, int at)
    {
        double s = (DateTime.UtcNow - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        ulong v = ((ulong)Math.Floor(s) << 32) | (uint)((s - Math.Floor(s)) * 4294967296.0);
        for (int i = 0; i < 8; i++)
        {
            a[at + i] = (byte)(v >> (56 - 8 * i));
        }
    }
}
