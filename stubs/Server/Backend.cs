// Stand-in for the salon's SysaNix back end: its state and the answer to each command, as PROTOCOL.md describes.
using System.Globalization;
using System.Net;
using System.Xml.Linq;

namespace SysaNixServer;

/// <summary>
/// Answers one XML command per call from in-memory sites, clients, bookings and offers, and keeps
/// every change only for the life of the process. Start dates each booking from today's date plus
/// its day offset and time. Answer then picks the site by its id and dispatches on the command
/// name. Free times are found by stepping in 15-minute slots across the employee's hours and
/// skipping any slot that overlaps a booking. Booking a time checks it against those same free
/// slots. Card details pass only if the number passes a Luhn check and the expiry month has not yet
/// ended.
/// </summary>
public class Location { public string Gid, Company, Address, City, State, Zipcode, Phone1, Phone2, Email, SrvSchedule, EmpSchedule, Lat, Longi; }
public class Service { public string Gid, Department, Description, Price, Pd, ResourceCatId = ""; public int Minutes, Init, Delay, Complete; public List<string> Locations; }
public class Employee { public string Gid, First, Last, Department, Bio, Start, End; public List<string> Locations, Services; public List<int> Days; }
public class Client { public string Gid, Email, Password, First, Last, Eo = "true", LocationGid, Locs = "", Addr1 = "", Addr2 = "", City = "", State = "", Zipcode = "", Phone1 = "", Phone2 = "", CcRecordGid = ""; public bool CcRequired; public int PointsEarned, PointsUsed; }
public class Booking { public string Gid, Client, Location, Employee, Service; public int Day; public string Time; public DateTime Start; public int Minutes; public bool CheckedIn; }
public class Purchase { public string Client, Description; public int Day; }
public class Review { public string Location, Name, Title, Text; public int Day, Rating; }
public class Event { public string Subject, Text; public int Day; }
public class GalleryItem { public string Id, Caption, File; }
public class LastMinute { public int Id, Day, Discount; public string Location, Service, Employee, Time; public bool Closed; }
public class Special { public string Enabled, AlwaysPop, Id, Text; public int StartDay, EndDay; }
public class Points { public int Booking, Review, Referral; }

public class Site
{
    public string Id, Company, WebFolder, Image = "", Specials = "";
    public bool IsCloud = true, MobileEnabled = true;
    public Dictionary<string, string> Settings = new(), Social = new();
    public Special Special;
    public Points Points = new();
    public List<string> Prizes = new();
    public List<Location> Locations = new();
    public List<Service> Services = new();
    public List<Employee> Employees = new();
    public List<Client> Clients = new();
    public List<Booking> Bookings = new();
    public List<Purchase> Purchases = new();
    public List<Review> Reviews = new();
    public List<Event> Events = new();
    public List<GalleryItem> Gallery = new();
    public List<LastMinute> LastMinute = new();
    public List<string[]> Referrals = new();
    public Dictionary<string, DateTime> Spins = new();
}

public class Backend
{
    public List<Site> Sites = new();
    int nextId = 9000;
    readonly Random random = new();
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    static DateTime Today => DateTime.Today;
    static string Enc(object value) => WebUtility.UrlEncode(Convert.ToString(value, Invariant));
    static string Dec(string value) => WebUtility.UrlDecode(value ?? "");
    static string Xml(XElement element) => element.ToString(SaveOptions.DisableFormatting);
    static string Root(params object[] content) => Xml(new XElement("root", content));
    static string Result(params object[] content) => Xml(new XElement("result", content.Length == 0 ? new object[] { "" } : content));
    static string Error(string code) => Root(new XElement("error", code));
    static string Success(bool ok) => Root(new XElement("success", ok ? 1 : 0));
    static XElement Record(params (string name, object value)[] fields) =>
        new XElement("record", fields.Select(f => new XElement(f.name, Convert.ToString(f.value, Invariant))));
    string NewGid() => (++nextId).ToString();

    /// <summary>Dates the data's bookings from today.</summary>
    public Backend Start()
    {
        foreach (var site in Sites)
            foreach (var b in site.Bookings)
            {
                b.Start = Today.AddDays(b.Day) + TimeSpan.Parse(b.Time, Invariant);
                b.Minutes = Duration(site.Services.First(s => s.Gid == b.Service));
            }
        return this;
    }

    /// <summary>One POST of WebRequests.PackageXML: the answer the app's parser reads.</summary>
    public string Answer(string body, string baseUrl)
    {
        var root = XDocument.Parse(body).Root;
        string Value(string name) => (root.Element(name)?.Value ?? "").Trim();
        var command = Value("command");
        var p = Enumerable.Range(1, 13).Select(i => Dec(Value("param" + i))).ToArray();
        if (command == "findsalon") return FindSalon(p[0]);
        var site = Sites.FirstOrDefault(s => s.Id == Value("siteid"));
        if (site == null) return Error("nosite");
        if (!site.MobileEnabled) return Error("mobiledisabled");
        var client = site.Clients.FirstOrDefault(c => c.Gid == p[0]);
        switch (command)
        {
            case "validatesite": return Xml(SiteData(site));
            case "validatelogin": return ValidateLogin(site, p[0].ToLowerInvariant(), p[1]);
            case "forgotpassword":
                var known = site.Clients.FirstOrDefault(c => c.Email == p[0].ToLowerInvariant());
                if (known == null) return Error("missingemail");
                Console.WriteLine($"forgotpassword: mail to {known.Email}");
                return Success(true);
            case "registeraccount": return Register(site, p);
            case "servicelist":
                return Result(site.Services.Where(s => s.Locations.Contains(p[0]) && s.Description.Contains(p[2], StringComparison.OrdinalIgnoreCase))
                    .Select(s => Record(("gid", s.Gid), ("department", s.Department), ("description", s.Description), ("price", s.Price), ("pd", s.Pd))).ToArray());
            case "appointmentemployees":
                return Result(site.Employees.Where(e => e.Locations.Contains(p[1]) && e.Services.Contains(p[2]))
                    .Select(e => Record(("fullname", e.First + " " + e.Last), ("gid", e.Gid))).ToArray());
            case "getlocaltimestamp": return Result(Record(("localdate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", Invariant))));
            case "showavailable": return ShowAvailable(site, DateTime.Parse(p[0], Invariant), p[2], p[4], p[5]);
            case "bookappointment": return Book(site, p);
            case "futureappointments":
            case "appointmenthistory":
                var now = DateTime.Parse(p[1], Invariant);
                return Appointments(site, site.Bookings.Where(b => b.Client == p[0] && (command == "futureappointments" ? b.Start >= now : b.Start < now)), true);
            case "todaysappointments":
                return Appointments(site, site.Bookings.Where(b => b.Client == p[0] && b.Start.Date == DateTime.Parse(p[1], Invariant).Date), false);
            case "cancelappointment":
                return Success(site.Bookings.RemoveAll(b => b.Gid == p[0]) > 0);
            case "updateclientinfo":
                if (client == null) return Success(false);
                (client.Phone1, client.Phone2, client.Email, client.Addr1, client.Addr2, client.City, client.State, client.Zipcode) =
                    (p[1], p[2], p[3].ToLowerInvariant(), p[4], p[5], p[6], p[7], p[8]);
                return Success(true);
            case "checkin":
                var today = site.Bookings.FirstOrDefault(b => b.Client == p[0] && b.Start.Date == DateTime.Parse(p[1], Invariant).Date);
                if (today == null) return Success(false);
                today.CheckedIn = true;
                return Success(true);
            case "deleteclientaccount": return Success(site.Clients.Remove(client));
            case "reviews":
                return Result(site.Reviews.Where(r => r.Location == p[0]).OrderByDescending(r => r.Day).Select(r => Record(("name", Enc(r.Name)),
                    ("date", Enc(Today.AddDays(r.Day).ToString("yyyy-MM-dd"))), ("text", Enc(r.Text)), ("title", Enc(r.Title)), ("rating", r.Rating))).ToArray());
            case "savereview":
                site.Reviews.Add(new Review { Location = p[0], Title = Dec(p[2]), Text = Dec(p[3]), Rating = int.Parse(p[4]), Name = Dec(p[5]) });
                return Result(new XElement("result", 1), new XElement("points", Earn(site, p[1], site.Points.Review)));
            case "retailhistory":
                return Result(site.Purchases.Where(x => x.Client == p[0] && x.Description.Contains(p[1], StringComparison.OrdinalIgnoreCase))
                    .Select(x => Record(("description_text", x.Description), ("orddate", Today.AddDays(x.Day).ToString("yyyy-MM-dd")))).ToArray());
            case "loyalty":
                if (client == null) return Result();
                return Result(Record(("pointsearned", client.PointsEarned), ("pointsused", client.PointsUsed), ("pointsavailable", client.PointsEarned - client.PointsUsed)));
            case "sendreferral":
                site.Referrals.Add(p.Take(9).ToArray());
                return Result(new XElement("points", Earn(site, p[0], site.Points.Referral)));
            case "specials": return site.Specials;
            case "addorupdatecconfile": return CardOnFile(site, client, p);
            case "employeebios":
                return Result(site.Employees.Select(e => Record(("description", e.Department), ("FirstName", e.First), ("LastName", e.Last), ("Bio", e.Bio), ("Gid", e.Gid))).ToArray());
            case "latlong":
                var address = Dec(p[0]);
                var place = site.Locations.FirstOrDefault(l => address.Contains(l.Address, StringComparison.OrdinalIgnoreCase));
                return place == null ? Error("dataerror") : Result(Record(("lat", place.Lat), ("longi", place.Longi)));
            case "getevents":
                return Result(site.Events.Where(e => e.Day >= 0).OrderBy(e => e.Day).Select(e => Record(("eventdate", Enc(Today.AddDays(e.Day).ToString("yyyy-MM-dd"))),
                    ("eventsubject", Enc(e.Subject)), ("eventtext", Enc(e.Text)))).ToArray());
            case "getimagegallery":
                return Result(site.Gallery.Select(g => Record(("caption", Enc(g.Caption)), ("url", Enc($"{baseUrl}/sysanix/{site.Id}/{g.File}?id={g.Id}")), ("photogalleryid", g.Id))).ToArray());
            case "getlastminuteappointments": return LastMinutes(site, p[0]);
            case "updatelastminuteappointment":
                var opening = site.LastMinute.FirstOrDefault(l => l.Id.ToString() == p[0]);
                if (opening == null) return Success(false);
                opening.Closed = true;
                Console.WriteLine($"last-minute {opening.Id}: {(p[1] == "1" ? "booked" : "void")}");
                return Success(true);
            case "playspintowin": return Spin(site, p[0]);
            default: return Error("invalidcommand");
        }
    }

    string FindSalon(string term)
    {
        var found = Sites.Where(s => s.Company.Contains(term, StringComparison.OrdinalIgnoreCase)
            || s.Locations.Any(l => l.City.Contains(term, StringComparison.OrdinalIgnoreCase))).ToList();
        if (found.Count == 0) return Error("norows");
        return Root(found.Select(s =>
        {
            var l = s.Locations.FirstOrDefault() ?? new Location();
            return new XElement("salon", new XElement("clientid", s.Id), new XElement("company", Enc(s.Company)), new XElement("webfolder", s.WebFolder),
                new XElement("mobiledisabled", s.MobileEnabled ? 0 : 1), new XElement("address", Enc(l.Address)), new XElement("city", Enc(l.City)),
                new XElement("state", Enc(l.State)), new XElement("zipcode", Enc(l.Zipcode)), new XElement("image", Enc(s.Image)),
                new XElement("iscloud", s.IsCloud.ToString().ToLower()));
        }).ToArray());
    }

    static XElement SiteData(Site site, params object[] before)
    {
        var special = site.Special;
        return new XElement("result", before,
            new XElement("settings", site.Settings.Select(s => new XElement(s.Key, s.Value)),
                new XElement("company", Enc(site.Company)), new XElement("webfolder", site.WebFolder), new XElement("iscloud", site.IsCloud.ToString().ToLower())),
            special == null ? null : new XElement("special", new XElement("enabled", special.Enabled), new XElement("alwayspop", special.AlwaysPop),
                new XElement("id", special.Id), new XElement("start", Today.AddDays(special.StartDay).ToString("yyyy-MM-dd")),
                new XElement("end", Today.AddDays(special.EndDay).ToString("yyyy-MM-dd 23:59:59")), new XElement("text", special.Text)),
            new XElement("social", site.Social.Select(s => new XElement(s.Key, s.Value))),
            new XElement("locations", site.Locations.Select(l => new XElement("location", new XElement("gid", l.Gid), new XElement("company", l.Company),
                new XElement("address", l.Address), new XElement("city", l.City), new XElement("state", l.State), new XElement("zipcode", l.Zipcode),
                new XElement("phone1", l.Phone1), new XElement("phone2", l.Phone2), new XElement("email", l.Email), new XElement("srvschedule", l.SrvSchedule),
                site.IsCloud ? null : new XElement("empschedule", l.EmpSchedule)))));
    }

    string ValidateLogin(Site site, string email, string password)
    {
        var c = site.Clients.FirstOrDefault(x => x.Email == email && x.Password == password);
        if (c == null) return Result();
        return Xml(SiteData(site, Record(("locationgid", c.LocationGid), ("gid", c.Gid), ("eo", c.Eo), ("first", c.First), ("last", c.Last),
            ("locs", c.Locs), ("addr1", c.Addr1), ("addr2", c.Addr2), ("city", c.City), ("state", c.State), ("zipcode", c.Zipcode),
            ("phone1", c.Phone1), ("phone2", c.Phone2), ("email", c.Email), ("ccrequired", c.CcRequired.ToString().ToLower()), ("ccrecordgid", c.CcRecordGid))));
    }

    string Register(Site site, string[] p)
    {
        var email = p[8].ToLowerInvariant();
        if (site.Clients.Any(c => c.Email == email)) return Error("An account already exists for " + email + ". Please log in or use Forgot Password.");
        site.Clients.Add(new Client { Gid = NewGid(), First = p[0], Last = p[1], Phone2 = p[7], Email = email, Password = p[9], LocationGid = p[10], Locs = p[10] });
        return Success(true);
    }

    int Earn(Site site, string clientGid, int points)
    {
        var c = site.Clients.FirstOrDefault(x => x.Gid == clientGid);
        if (c == null) return 0;
        c.PointsEarned += points;
        return points;
    }

    static int Duration(Service s) => s.Init + s.Delay + s.Complete > 0 ? s.Init + s.Delay + s.Complete : s.Minutes;

    /// <summary>The starts on a date where the employee works at the location and the service fits without overlapping a booking.</summary>
    static IEnumerable<DateTime> FreeStarts(Site site, DateTime date, string locationGid, Employee e, Service s)
    {
        if (e == null || s == null || !e.Locations.Contains(locationGid) || !e.Services.Contains(s.Gid) || !e.Days.Contains((int)date.DayOfWeek)) yield break;
        var end = date.Date + TimeSpan.Parse(e.End, Invariant);
        for (var start = date.Date + TimeSpan.Parse(e.Start, Invariant); start.AddMinutes(Duration(s)) <= end; start = start.AddMinutes(15))
        {
            var finish = start.AddMinutes(Duration(s));
            if (!site.Bookings.Any(b => b.Employee == e.Gid && b.Start < finish && start < b.Start.AddMinutes(b.Minutes))) yield return start;
        }
    }

    string ShowAvailable(Site site, DateTime date, string locationGid, string empGid, string serviceGid)
    {
        var e = site.Employees.FirstOrDefault(x => x.Gid == empGid);
        var s = site.Services.FirstOrDefault(x => x.Gid == serviceGid);
        return Result(FreeStarts(site, date, locationGid, e, s).Select(t =>
        {
            var record = Record(("LOCATIONGID", locationGid), ("START_DATE", t.ToString("yyyy-MM-dd")), ("START_TIME", t.ToString("HH:mm")),
                ("EMPGID", e.Gid), ("ITEMGID", s.Gid), ("FULL_NAME", e.First + " " + e.Last), ("DESCRIPTION", s.Description));
            if (s.Init + s.Delay + s.Complete > 0)
                record.Add(new XElement("init", s.Init), new XElement("delay", s.Delay), new XElement("complete", s.Complete), new XElement("resourcecatid", s.ResourceCatId));
            return record;
        }).ToArray());
    }

    string Book(Site site, string[] p)
    {
        var start = DateTime.Parse(p[1], Invariant);
        var e = site.Employees.FirstOrDefault(x => x.Gid == p[4]);
        var s = site.Services.FirstOrDefault(x => x.Gid == p[5]);
        if (!FreeStarts(site, start.Date, p[2], e, s).Contains(start)) return Result(new XElement("success", 0));
        site.Bookings.Add(new Booking { Gid = NewGid(), Client = p[3], Location = p[2], Employee = e.Gid, Service = s.Gid, Start = start, Minutes = Duration(s) });
        int.TryParse(p[12], out var discount);
        var message = $"Your {s.Description} with {e.First} on {start:d} at {start:t} is booked." + (discount > 0 ? $" Your {discount}% last-minute discount is applied." : "");
        return Result(new XElement("success", 1), new XElement("bookingresultmessage", message), new XElement("points", Earn(site, p[3], site.Points.Booking)));
    }

    string Appointments(Site site, IEnumerable<Booking> bookings, bool withGid) =>
        Result(bookings.OrderBy(b => b.Start).Select(b =>
        {
            var e = site.Employees.First(x => x.Gid == b.Employee);
            var record = Record(("sd", b.Start.ToString("yyyy-MM-dd")), ("st", b.Start.ToString("HH:mm")), ("first", e.First),
                ("service", site.Services.First(x => x.Gid == b.Service).Description), ("empgid", e.Gid), ("itemgid", b.Service),
                ("fullname", e.First + " " + e.Last), ("locationgid", b.Location));
            if (withGid) record.Add(new XElement("gid", b.Gid));
            return record;
        }).ToArray());

    static bool Luhn(string digits)
    {
        int sum = 0;
        for (int i = 0; i < digits.Length; i++)
        {
            int d = digits[digits.Length - 1 - i] - '0';
            if (i % 2 == 1) d = d * 2 > 9 ? d * 2 - 9 : d * 2;
            sum += d;
        }
        return sum % 10 == 0;
    }

    string CardOnFile(Site site, Client client, string[] p)
    {
        var number = new string(p[3].Where(char.IsDigit).ToArray());
        var valid = client != null && number.Length >= 12 && number.Length == p[3].Replace(" ", "").Length && Luhn(number)
            && int.TryParse(p[4], out var month) && int.TryParse(p[5], out var year) && month is >= 1 and <= 12
            && new DateTime(year, month, 1).AddMonths(1) > Today;
        if (!valid) return Error("cardvalidationfailed");
        client.CcRequired = false;
        if (client.CcRecordGid == "") client.CcRecordGid = NewGid();
        return Success(true);
    }

    string LastMinutes(Site site, string locationGid) =>
        Result(site.LastMinute.Where(l => !l.Closed && l.Location == locationGid && Today.AddDays(l.Day) + TimeSpan.Parse(l.Time, Invariant) > DateTime.Now).Select(l =>
        {
            var s = site.Services.First(x => x.Gid == l.Service);
            var e = site.Employees.First(x => x.Gid == l.Employee);
            return Record(("lastminuteid", l.Id), ("appttime", Enc((Today.AddDays(l.Day) + TimeSpan.Parse(l.Time, Invariant)).ToString("yyyy-MM-dd HH:mm:ss"))),
                ("locationid", Enc(l.Location)), ("locationdesc", Enc(site.Locations.First(x => x.Gid == l.Location).Address)), ("serviceid", Enc(s.Gid)),
                ("servicedesc", Enc(s.Description)), ("employeeid", Enc(e.Gid)), ("employeedesc", Enc(e.First + " " + e.Last)), ("discountpct", Enc(l.Discount)));
        }).ToArray());

    string Spin(Site site, string clientGid)
    {
        if (site.Spins.TryGetValue(clientGid, out var last) && last.Date == Today)
            return Result(Record(("iswinner", "false"), ("message", "You have already played today.")));
        site.Spins[clientGid] = DateTime.Now;
        var win = site.Prizes.Count > 0 && random.Next(2) == 0;
        return Result(Record(("iswinner", win ? "true" : "false"), ("message", win ? site.Prizes[random.Next(site.Prizes.Count)] : "Sorry, no prize this time.")));
    }
}
