/*
 * Tests the app's settings, request and storage code through the shared AppTest base. They cover
 * available-time filtering, error-code messages, site-settings parsing, login, booking and loyalty
 * points. Each test first sets the static Settings fields, because the WebRequests calls read the
 * site id, the logged-in client and SVSettings from there. AsClient, Times and WednesdayFrom set
 * up that state and shorten the calls, and the tests rely on employee E3 having openings on
 * Wednesdays.
 */
using Xunit;

namespace QuadaLix.Tests;

/// <summary>The rules the jobs rest on: settings and error parsing, login, booking, available times and points.</summary>
public class RuleTests : AppTest
{
    /// <summary>
    /// Replaces the site id, logged-in client and SVSettings on every call, so settings changed by
    /// an earlier step do not carry over; when no settings are given, the scan covers 7 days and no
    /// booking flags are set.
    /// </summary>
    static void AsClient(string gid, SettingRecord settings = null)
    {
        Settings.SVSiteId = "1042";
        Settings.loggedInClient = new ClientRecord { Gid = gid, LocationGid = "L1", FirstName = "Olive", LastName = "Off" };
        Settings.SVSettings = settings ?? new SettingRecord { MaxDaysToScan = "7" };
    }

    /// <summary>
    /// Sends the date as yyyy-MM-dd with fixed location, service and address, and blocks on the
    /// task with Result.
    /// </summary>
    static List<AppointmentRecord> Times(DateTime date, string employee = "E1") =>
        WebRequests.GetAvailableTimes(date.ToString("yyyy-MM-dd"), "L1", employee, "S1", "100 Main St").Result;

    /// <summary>
    /// Returns the day itself if it is a Wednesday, otherwise the next Wednesday: for a Friday, (3
    /// - 5 + 7) % 7 = 5 days later; for a Wednesday, (3 - 3 + 7) % 7 = 0.
    /// </summary>
    static DateTime WednesdayFrom(DateTime day) => day.AddDays(((int)DayOfWeek.Wednesday - (int)day.DayOfWeek + 7) % 7);

    [Fact]
    public void AvailableTimes_KeepOnlyOnTheHourOrHalfHourStarts()
    {
        var tomorrow = DateTime.Today.AddDays(1);
        AsClient("C3");
        // Without either flag, quarter-past starts appear, so the filters below have something to
        // remove.
        Assert.Contains(Times(tomorrow), t => t.TimeValue.Minute == 15);
        Settings.SVSettings.OnlyBookOnHalfHour = true;
        var halfHours = Times(tomorrow);
        Assert.Contains(halfHours, t => t.TimeValue.Minute == 30);
        Assert.All(halfHours, t => Assert.Equal(0, t.TimeValue.Minute % 30));
        // The half-hour flag stays set here, so the all-zero minutes below show that the
        // on-the-hour rule wins when both flags are set.
        Settings.SVSettings.OnlyBookOnTheHour = true;
        var hours = Times(tomorrow);
        Assert.NotEmpty(hours);
        Assert.All(hours, t => Assert.Equal(0, t.TimeValue.Minute));
        // After filtering, the Gids are renumbered 0, 1, 2 … in list order rather than keeping any
        // earlier numbering.
        Assert.Equal(Enumerable.Range(0, hours.Count).Select(i => i.ToString()), hours.Select(t => t.Gid));

        // A Wednesday 9 to 15 days ahead, clear of the days the earlier steps used.
        var wednesday = WednesdayFrom(DateTime.Today.AddDays(9));
        Settings.SVSettings.OnlyBookOnTheHour = Settings.SVSettings.OnlyBookOnHalfHour = false;
        // ToList takes the slots before any booking changes what GetAvailableTimes would return.
        foreach (var taken in Times(wednesday, "E3").Where(t => t.StartTime == "09:30" || t.StartTime == "11:30").ToList())
            Assert.True((bool)WebRequests.AttemptBookAppointment(taken).Result.TaskObject);
        Settings.SVSettings.OnlyBookOnTheHour = true;
        // The test expects that once the 09:30 and 11:30 slots are taken, no on-the-hour start is
        // left for E3 from that date.
        Assert.Empty(Times(wednesday, "E3"));
    }

    [Fact]
    public void AvailableTimes_DropStartsWithinTheLeadHours()
    {
        var tomorrow = DateTime.Today.AddDays(1);
        AsClient("C3");
        Assert.NotEmpty(Times(tomorrow));
        // A 48-hour lead time removes every start tomorrow, since each one is less than 48 hours
        // from now.
        Settings.SVSettings.BookingLeadHours = 48;
        Assert.Empty(Times(tomorrow));
    }

    [Fact]
    public void AvailableTimes_ScanForwardUpToMaxDaysToScan()
    {
        var start = DateTime.Today.AddDays(1);
        // Moves a Wednesday start one day on, so the scan has to move forward at least one day to
        // reach E3's openings.
        if (start.DayOfWeek == DayOfWeek.Wednesday) start = start.AddDays(1);
        var wednesday = WednesdayFrom(start);
        AsClient("C3");
        var found = Times(start, "E3");
        Assert.Equal(wednesday.ToString("yyyy-MM-dd"), found[0].StartDate);
        Assert.Equal("09:00", found[0].StartTime);
        // A one-day scan from a day that is not a Wednesday finds nothing.
        Settings.SVSettings.MaxDaysToScan = "1";
        Assert.Empty(Times(start, "E3"));
        // An empty scan limit returns nothing, even when the start day is a Wednesday itself.
        Settings.SVSettings.MaxDaysToScan = "";
        Assert.Empty(Times(wednesday, "E3"));
    }

    [Theory]
    [InlineData("nosite", "There was a problem displaying data from this location")]
    [InlineData("mobiledisabled", "mobiledisabled")]
    [InlineData("cardvalidationfailed", "Could not validate credit card. Please verify your info is valid.")]
    [InlineData("dataerror", "There was a problem loading the data.")]
    [InlineData("connectionerror", "Lumen Salon & Spa is currently offline. Please contact them to let them know, or try again later.")]
    [InlineData("passworderror", "Could not retrieve your password. Please contact us to enable your account.")]
    [InlineData("missingemail", "Could not locate your email address in our system. Please try a different email, or register a new account.")]
    [InlineData("Operation Aborted", "There was a problem booking this service. Please contact us to book this service instead.")]
    [InlineData("norows", "Could not find any companies matching your search terms.")]
    [InlineData("operation aborted Stylist is away", "Stylist is away")]
    [InlineData("Tom & Jerry", "Could not communicate with the server. Please try again.")]
    public void WasError_TurnsEachCodeIntoItsMessage(string code, string message)
    {
        // The connectionerror message includes the company name, with the ampersand kept as is.
        Settings.CompanyName = "Lumen Salon & Spa";
        // Known codes map to fixed messages, mobiledisabled is returned unchanged, and text after
        // an "operation aborted" prefix is shown on its own. Any other code gets the generic
        // communication message.
        Assert.True(Settings.WasError("<root><error>" + code + "</error></root>", out var shown));
        Assert.Equal(message, shown);
        // Without an error element the result is false, and the message is an empty string, not
        // null.
        Assert.False(Settings.WasError("<root><success>1</success></root>", out shown));
        Assert.Equal("", shown);
    }

    [Fact]
    public void ValidateNodeBool_ReadsZeroOneAndWordsAndFallsBackOnlyWhenMissing()
    {
        var node = (string value) => new System.Xml.Linq.XElement("x", value);
        // Only a missing node uses the fallback; text that cannot be read, such as "maybe", gives
        // false.
        Assert.True(Settings.ValidateNodeBool(null, true));
        Assert.False(Settings.ValidateNodeBool(node("0"), true));
        Assert.True(Settings.ValidateNodeBool(node("1"), false));
        Assert.True(Settings.ValidateNodeBool(node("True"), false));
        Assert.False(Settings.ValidateNodeBool(node("maybe"), true));
    }

    /// <summary>
    /// {0} fills iscloud and {1} adds extra elements to the single location; the company value is
    /// URL-encoded and is expected to come back decoded.
    /// </summary>
    const string SiteXml = "<result><settings><mobileappenabled>0</mobileappenabled><mdhidespin>1</mdhidespin><leadhours>3</leadhours>" +
        "<imagepackid>-2</imagepackid><buttonopacity>0</buttonopacity><buttonradius>12</buttonradius><company>Cut+%26+Co</company>" +
        "<webfolder>cutco</webfolder><iscloud>{0}</iscloud><color1>112233</color1><maxdaystoscan>5</maxdaystoscan></settings>" +
        "<special><enabled>1</enabled><id>9</id><start>2026-01-01</start><end>2026-01-31</end><text>Hi</text></special>" +
        "<social><homelink>cutco.example</homelink></social><locations><location><gid>A</gid><company>Cut</company><address>1 A St</address>" +
        "<city>Ames</city><state>IA</state><zipcode>50010</zipcode><phone1>1</phone1><phone2></phone2><email>a@cut.example</email>" +
        "<srvschedule>1</srvschedule>{1}</location></locations></result>";

    [Fact]
    public void StoreAllCompanySettings_StoresSettingsSpecialSocialAndCloudLocations()
    {
        Settings.StoreAllCompanySettings(string.Format(SiteXml, "true", ""));
        var s = Settings.SVSettings;
        // The values read are mobileappenabled 0 as false, imagepackid -2 as 0 and buttonopacity 0
        // as 1.0, and maxdaystoscan is kept as a string.
        Assert.Equal((false, true, 3, 0, 1.0, 12, "112233", "5"), (s.MobileAppEnabled, s.HideSpin, s.BookingLeadHours, s.ImagePackId, s.ButtonOpacity, s.ButtonRadius, s.Color1, s.MaxDaysToScan));
        Assert.Equal(("Cut & Co", "cutco", true), (Settings.CompanyName, Settings.SVWebFolder, Settings.IsCloud));
        Assert.Equal((true, false, "9", "Hi"), (Settings.salonSpecials.Enabled, Settings.salonSpecials.AlwaysPop, Settings.salonSpecials.Id, Settings.salonSpecials.Text));
        Assert.Equal("cutco.example", s.SocialWebsite);
        var location = Assert.Single(Settings.salonLocations);
        // On the cloud, UseWorkSchedule is left as an empty string.
        Assert.Equal(("A", "1 A St", "a@cut.example", "1", ""), (location.Gid, location.Address, location.Email, location.SrvSchedule, location.UseWorkSchedule));
    }

    [Fact]
    public void StoreAllCompanySettings_ReadsTheWorkScheduleOfLocationsOffTheCloud()
    {
        // Off the cloud, empschedule is stored inverted: true becomes "false", and false becomes
        // "true".
        Settings.StoreAllCompanySettings(string.Format(SiteXml, "false", "<empschedule>true</empschedule>"));
        Assert.False(Settings.IsCloud);
        Assert.Equal("false", Assert.Single(Settings.salonLocations).UseWorkSchedule);
        Settings.StoreAllCompanySettings(string.Format(SiteXml, "false", "<empschedule>false</empschedule>"));
        Assert.Equal("true", Assert.Single(Settings.salonLocations).UseWorkSchedule);
    }

    [Fact]
    public void AttemptLogin_RefusesUnknownAndOfflineClientsAndStoresASuccess()
    {
        Settings.SVSiteId = "1042";
        Assert.Equal("Invalid username or password", Settings.AttemptLogin(null, "jane@example.com", "nope").Result);
        Assert.Equal("Invalid username or password", Settings.AttemptLogin(null, "offline@example.com", "secret3").Result);
        // A failed login stores no username and loads no settings.
        Assert.Equal("", new Database().GetLoginInfo().Result.Username);
        Assert.Null(Settings.SVSettings);
        // The email is trimmed and lower-cased and the password is trimmed before the match and
        // before saving; an empty string means success.
        Assert.Equal("", Settings.AttemptLogin(null, " KIM@example.com ", "secret4 ").Result);
        var login = new Database().GetLoginInfo().Result;
        Assert.Equal(("kim@example.com", "secret4"), (login.Username, login.Password));
        Assert.Equal(("C4", "Kim"), (Settings.loggedInClient.Gid, Settings.loggedInClient.FirstName));
        // A successful login also loads the site's locations.
        Assert.Equal(2, Settings.salonLocations.Count);
    }

    [Fact]
    public void AttemptBookAppointment_ReportsSuccessATakenSlotAndAnError()
    {
        AsClient("C3");
        // The last slot two days out is far enough ahead to pass the lead-hours rule.
        var slot = Times(DateTime.Today.AddDays(2)).Last();
        var booked = WebRequests.AttemptBookAppointment(slot).Result;
        Assert.True((bool)booked.TaskObject);
        // The confirmation uses the current culture's short date and time, and it includes the
        // points earned.
        Assert.Equal($"Your Haircut with Alice on {slot.TimeValue:d} at {slot.TimeValue:t} is booked. You have earned 10 loyalty points.", booked.ErrorMessage);
        var taken = WebRequests.AttemptBookAppointment(slot).Result;
        // Booking the same slot again fails with the unavailable-slot message.
        Assert.Equal((false, "Could not book appointment. The time slot you have chosen may have just become unavailable. Please try another."), ((bool)taken.TaskObject, taken.ErrorMessage));
        // Site id 404 makes the request fail, and the message is a generic one with a trailing
        // space.
        Settings.SVSiteId = "404";
        var error = WebRequests.AttemptBookAppointment(slot).Result;
        Assert.Equal((false, "Could not process request. "), ((bool)error.TaskObject, error.ErrorMessage));
    }

    [Fact]
    public void ReviewsAndReferrals_TellThePointsEarned()
    {
        AsClient("C3");
        // The points are read first as a baseline, because the total carries over between calls.
        var before = int.Parse(((LoyaltyInfo)WebRequests.GetLoyaltyInfo().Result.TaskObject).PointsEarned);
        var review = WebRequests.SaveReview("Fine", "All good", "4").Result;
        Assert.Equal((true, "\n\nYou have earned 5 loyalty points for this review."), ((bool)review.TaskObject, review.ErrorMessage));
        var referral = WebRequests.StoreReferralData("Al", "Bee", "", "al@example.com", "").Result;
        Assert.Equal((true, "\n\nYou have earned 20 loyalty points."), ((bool)referral.TaskObject, referral.ErrorMessage));
        var info = (LoyaltyInfo)WebRequests.GetLoyaltyInfo().Result.TaskObject;
        // 5 points for the review plus 20 for the referral gives 25.
        Assert.Equal(before + 25, int.Parse(info.PointsEarned));
        Settings.SVSiteId = "404";
        Assert.False((bool)WebRequests.SaveReview("Fine", "All good", "4").Result.TaskObject);
        var refused = WebRequests.StoreReferralData("Al", "Bee", "", "al@example.com", "").Result;
        // With site 404 the referral reports the same message that WasError gives for nosite.
        Assert.Equal((false, "There was a problem displaying data from this location"), ((bool)refused.TaskObject, refused.ErrorMessage));
    }
}
