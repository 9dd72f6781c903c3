/*
 * Each test drives the app through the AppTest helpers: a fresh App, taps on captions, typed
 * fields and answered dialogs. It then checks the shown screen, Settings, the stored login in
 * Database, or the back end queried directly through WebRequests. The base constructor resets the
 * app's static state, stored login and custom images before every test. The back-end process is
 * started once for the whole run, though, so bookings, cancellations, reviews and deleted accounts
 * made by one test remain for the tests after it. Tests therefore check effects relative to what
 * they see, as the cancel loop does by counting the list it finds.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using QuadaLixHost;
using Xunit;

namespace QuadaLix.Tests;

/// <summary>One test a job of JOBS.md, driven through the app's pages as a person would.</summary>
public class JobTests : AppTest
{
    [Fact]
    public void Start_ShowsTheSitesMenuWithItsDetails()
    {
        var menu = Start();
        var buttons = new[] { "APPOINTMENTS", "SERVICES", "SPECIALS", "EVENTS", "LOYALTY", "STAFF BIOS", "GALLERY", "GIFT CERTS", "REFER FRIENDS", "REVIEWS", "SPIN & WIN", "MY PROFILE" };
        // The three top image buttons come first, so the menu buttons start at index 3. A caption
        // may carry an image suffix such as "APPOINTMENTS (image from stream)", and splitting on "
        // (" keeps only the button name.
        Assert.Equal(buttons, menu.Actions.Skip(3).Select(a => a.caption.Split(" (")[0]));
        // The top buttons have no text, so each one's caption is just its image file name in
        // parentheses.
        Assert.Equal(new[] { "(menutopcheckin.png)", "(menutopcontactus.png)", "(menutopprofile.png)" }, menu.Actions.Take(3).Select(a => a.caption));
        // Both values are filled in from the back end while Start waits for the menu, so they
        // prove the site details were loaded.
        Assert.Equal("Lumen Salon & Spa", Settings.CompanyName);
        Assert.Equal(2, Settings.salonLocations.Count);
    }

    [Fact]
    public void SpecialPopup_ShowsOnceAndStoresItsId()
    {
        // The base constructor sets this flag to true so the popup stays out of every other test;
        // clearing it here lets this start raise the special.
        Settings.SpecialsAlreadyShown = false;
        Start();
        Answer("Holiday special: 20% off", "OK");
        // Answering the popup must store the id of the special shown in the login record.
        Assert.Equal("7", new Database().GetLoginInfo().Result.LastSpecialId);

        // The flag is cleared again, yet no dialog may be pending once the menu shows, so what
        // keeps the popup away is the id stored at the first start.
        Settings.SpecialsAlreadyShown = false;
        Start();
        Assert.Null(Phone.PendingDialog);
    }

    [Fact]
    public void LogIn_ChecksTheFieldsOpensThePageAndIsRememberedAtTheNextStart()
    {
        Tap(Start(), "LOYALTY");
        var login = WaitForPage<LoginPage>();
        // Both fields are still empty here, which must give the missing-information alert before
        // any call is made.
        Tap(login, "(button) Login");
        Answer("Login information missing", "OK");
        Fill(login, "jane@example.com", "wrong");
        Tap(login, "(button) Login");
        Answer("Invalid username or password", "OK");
        // The email is given in mixed case but stored in lower case, as the assertion two lines on
        // shows.
        Fill(login, "Jane@Example.com", "secret1");
        Tap(login, "(button) Login");
        WaitForPage<LoyaltyPage>();
        Assert.Equal("jane@example.com", new Database().GetLoginInfo().Result.Username);

        // Only the in-memory client is dropped; the Database login stays. The next start must
        // therefore log in from the stored details and open LoyaltyPage without showing LoginPage.
        Settings.loggedInClient = null;
        Tap(Start(), "LOYALTY");
        WaitForPage<LoyaltyPage>();
        Assert.Equal("C1", Settings.loggedInClient.Gid);
    }

    [Fact]
    public void SignUp_AsksForEachFieldThenCreatesAndLogsIn()
    {
        Tap(Start(), "REFER FRIENDS");
        Tap(WaitForPage<LoginPage>(), "(signupbuttoninactive.png)");
        var signup = WaitForPage<SignupPage>();
        // Fill skips nulls and leaves fields beyond its array untouched, so the values build up
        // from row to row in field order: first, last, phone, email, password, confirm. Each tap
        // must report the first field still wrong. For example, row 4 gives the email "nora" and
        // gets the email alert, row 5 fixes the email and gets the password alert, and row 7's
        // "pass8" against "pass9" gets the mismatch alert.
        var steps = new (string[] fields, string alert)[]
        {
            (new string[0], "First name is required."),
            (new[] { "Nora" }, "Last name is required."),
            (new[] { null, "Quinn" }, "A phone number is required."),
            (new[] { null, null, "217-555-0177", "nora" }, "A valid email address is required."),
            (new[] { null, null, null, "nora@example.com" }, "A password is required."),
            (new[] { null, null, null, null, "pass9" }, "Please re-enter your password"),
            (new[] { null, null, null, null, null, "pass8" }, "Your passwords do not match."),
            (new[] { null, null, null, null, null, "pass9" }, "Please select a location."),
        };
        foreach (var (fields, alert) in steps)
        {
            Fill(signup, fields);
            Tap(signup, "Create Acount");
            Answer(alert, "OK");
        }
        Tap(signup, "Select a Location");
        // Index 1 of the location list is 200 Oak Ave, which is why the client created later
        // carries the location L2.
        Screen.Pick(Find<ListView>(WaitFor(s => s.Page is LocationList && s.Text.Contains("200 Oak Ave"), "locations")), 1);
        // Waiting for the address on the signup page makes sure the location pick has been applied
        // before the account is created.
        Tap(WaitForText("200 Oak Ave"), "Create Acount");
        WaitForPage<ReferralPage>();
        Assert.Equal("L2", Settings.loggedInClient.LocationGid);
        Assert.Equal("nora@example.com", new Database().GetLoginInfo().Result.Username);
    }

    [Fact]
    public void ForgotPassword_SendsOnlyToAKnownEmail()
    {
        Tap(Start(), "LOYALTY");
        Tap(WaitForPage<LoginPage>(), "Forgot Password");
        var forgot = WaitForPage<ForgotPasswordPage>();
        Tap(forgot, "(button)");
        Answer("Please enter your email address.", "OK");
        Fill(forgot, "nobody@example.com");
        Tap(forgot, "(button)");
        Answer("Could not send password!", "OK");
        Fill(forgot, "jane@example.com");
        Tap(forgot, "(button)");
        Answer("Your password has been sent!", "OK");
        // A successful send closes the page and returns to the login page.
        WaitForPage<LoginPage>();
    }

    /// <summary>Picks the service and provider on AppointmentBook, continues and returns the times offered.</summary>
    static Screen ChooseServiceAndProvider(Screen book, string service, string provider)
    {
        Tap(book, "Select Service");
        var services = WaitFor(s => s.Page is ServiceList && s.Text.Contains(service), "services");
        var list = Find<ListView>(services);
        // The row is found by its Description on the UI thread rather than by a fixed position, so
        // the test does not depend on the list's order or grouping.
        Screen.Pick(list, OnUi(() => list.Items.FindIndex(i => ((ServiceRecord)i).Description == service)));
        Tap(WaitForText(service), "Select Employee");
        var providers = WaitFor(s => s.Page is EmployeeList && s.Text.Contains(provider), "providers");
        list = Find<ListView>(providers);
        Screen.Pick(list, OnUi(() => list.Items.FindIndex(i => ((EmployeeRecord)i).FullName == provider)));
        // CONTINUE is tapped only once AppointmentBook shows the provider's name, so both picks
        // have reached the booking page first.
        Tap(WaitFor(s => s.Page is AppointmentBook && s.Text.Contains(provider), "the chosen provider"), "CONTINUE");
        return WaitForPage<AppointmentSelectTime>();
    }

    [Fact]
    public void BookAnAppointment_StoresItWithMessageAndPointsAndTakesTheSlot()
    {
        var book = OpenLoggedIn<AppointmentBook>("APPOINTMENTS", "jane@example.com", "secret1");
        // No service has been picked yet, which must stop the flow with an alert.
        Tap(book, "CONTINUE");
        Answer("Please select a service.", "OK");
        // The location button shows the current location as its caption; picking index 1 switches
        // it to 200 Oak Ave.
        Tap(book, "(button) 100 Main St");
        Screen.Pick(Find<ListView>(WaitFor(s => s.Page is LocationList && s.Text.Contains("200 Oak Ave"), "locations")), 1);
        book = WaitForPage<AppointmentBook>();
        Assert.Contains("(button) 200 Oak Ave", book.Text);
        // The target slot is 09:00 two days from today. The "d" and "t" formats below follow the
        // current culture, the same as the app's own text.
        var slot = DateTime.Today.AddDays(2) + TimeSpan.Parse("09:00");
        Screen.Date(Find<DatePicker>(book), slot.Date);
        var times = ChooseServiceAndProvider(book, "Haircut", "Alice Morgan");
        Assert.Equal("Select Time on " + slot.ToString("d"), times.Page.Title);
        var first = times.Actions[0];
        // The first time offered must be the 09:00 slot, and tapping it books that slot.
        Assert.StartsWith(slot.ToString("t"), first.caption);
        Screen.Tap(first.element);
        Tap(WaitForPage<AppointmentConfirm>(), "Confirm Appointment");
        var done = WaitForPage<AppointmentComplete>();
        Assert.Contains("Haircut with Alice", done.Text);
        Assert.Contains("You have earned 10 loyalty points.", done.Text);
        Tap(done, "Go To Main Menu");
        WaitForPage<MainMenu>();
        // The back end is asked directly for the times still open that day at L2. Times must
        // remain, but the booked 09:00 slot must no longer be among them.
        var left = WebRequests.GetAvailableTimes(slot.ToString("yyyy-MM-dd"), "L2", "E1", "S1", "200 Oak Ave").Result;
        Assert.NotEmpty(left);
        Assert.DoesNotContain(left, t => t.TimeValue == slot);
        Assert.Contains(WebRequests.GetAppointments(false).Result, a => a.Service == "Haircut" && a.LocationGid == "L2" && a.StartDate == slot.ToString("yyyy-MM-dd"));
    }

    [Fact]
    public void CardOnFile_ChecksTheCardBeforeTheConfirmPage()
    {
        // This client must give a card before the confirm page is reached.
        var book = OpenLoggedIn<AppointmentBook>("APPOINTMENTS", "carl@example.com", "secret5");
        var times = ChooseServiceAndProvider(book, "Manicure", "Ben Carter");
        // Any caption containing ":" is a time, so this taps the first slot offered.
        Tap(times, ":");
        var card = WaitForPage<AppointmentCreditCard>();
        Assert.Contains("A card on file is required to book online.", card.Text);
        // Each Continue reports only the first failing check, in this order: number, month, year,
        // postal code, name, then validation. The card fields in order are number, postal code and
        // name, with the month and year set by pickers 0 and 1.
        Fill(card, "4111");
        Tap(card, "Continue");
        Answer("Enter a credit card number", "OK");
        Fill(card, "4111111111111112");
        Tap(card, "Continue");
        Answer("Enter a month", "OK");
        Screen.Pick(Find<Picker>(card, 0), 11);
        Tap(card, "Continue");
        Answer("Enter a year", "OK");
        Screen.Pick(Find<Picker>(card, 1), 2);
        Tap(card, "Continue");
        Answer("Enter postal code", "OK");
        Fill(card, null, "62704");
        Tap(card, "Continue");
        Answer("Enter name on card", "OK");
        Fill(card, null, null, "Carl Ng");
        Tap(card, "Continue");
        // "4111111111111112" passes every field check but is refused at validation;
        // "4111111111111111" is then accepted and opens the confirm page.
        Answer("Could not validate credit card", "OK");
        Fill(card, "4111111111111111");
        Tap(card, "Continue");
        WaitForPage<AppointmentConfirm>();

        // Going back and choosing a time again must skip the card page, because the card has now
        // been stored.
        Back();
        WaitForPage<AppointmentSelectTime>();
        Tap(Screen.Now(), ":");
        WaitForPage<AppointmentConfirm>();
    }

    [Fact]
    public void LastMinuteAppointment_IsBookedWithItsDiscountAndNoLongerOffered()
    {
        Tap(Start(), "APPOINTMENTS");
        LogIn("sam@example.com", "secret2");
        // After this login, the app offers the client's last-minute openings in a Yes/No alert.
        Answer("upcoming last minute appointments", "Yes");
        var offers = WaitFor(s => s.Page is LastMinutePage && s.Text.Contains("Haircut (20% off)"), "the openings");
        Screen.Pick(Find<ListView>(offers), 0);
        var confirm = WaitForPage<AppointmentConfirm>();
        // The opening is tomorrow at 15:00, shown as the short date followed by the short time.
        Assert.Contains(DateTime.Today.AddDays(1).ToString("d") + " " + (DateTime.Today + TimeSpan.Parse("15:00")).ToString("t"), confirm.Text);
        Tap(confirm, "Confirm Appointment");
        Assert.Contains("Your 20% last-minute discount is applied.", WaitForPage<AppointmentComplete>().Text);
        // The opening just booked must no longer be offered at L2.
        Assert.Empty((List<LastMinuteAppointment>)WebRequests.GetLastMinuteAppointments("L2").Result.TaskObject);
    }

    [Fact]
    public void FutureAppointments_CancelRemovesEachUntilNoneAreLeft()
    {
        var book = OpenLoggedIn<AppointmentBook>("APPOINTMENTS", "jane@example.com", "secret1");
        Tap(book, "(newaptsupcominginactivebutton.png)");
        var future = WaitFor(s => s.Page is AppointmentsFuture && s.Text.Contains("Pedicure"), "the future appointments");
        // The first appointment's Gid is kept so the test can try to cancel it again at the end.
        var first = WebRequests.GetAppointments(false).Result[0].Gid;
        // The loop runs as many times as the list had rows at the start. Each round asserts the
        // list is one shorter than before, so every cancel removes exactly one row, however many
        // appointments earlier tests added.
        for (var count = Find<ListView>(future).Items.Count; count > 0; count--)
        {
            var list = Find<ListView>(Screen.Now());
            Assert.Equal(count, OnUi(() => list.Items.Count));
            Screen.Pick(list, 0);
            Answer("Cancel this future appointment?", "Yes");
            Answer("Appointment has been cancelled.", "OK");
        }
        // Once the last appointment is cancelled, the empty list raises this alert.
        Answer("You have no future appointments scheduled.", "OK");
        Assert.Empty(WebRequests.GetAppointments(false).Result);
        // Cancelling an appointment that is already cancelled must report false.
        Assert.False(WebRequests.CancelAppointment(first).Result);
    }

    [Fact]
    public void PastAppointments_ListTheClientsEarlierBookings()
    {
        var book = OpenLoggedIn<AppointmentBook>("APPOINTMENTS", "jane@example.com", "secret1");
        Tap(book, "(newaptspastinactivebutton.png)");
        var past = WaitFor(s => s.Page is AppointmentsPast && s.Text.Contains("Manicure"), "the past appointments");
        // Each row reads "service | short date short time | provider's first name".
        Assert.Contains($"Haircut | {DateTime.Today.AddDays(-14):d} {DateTime.Today.AddHours(10):t} | Alice", past.Text);
        // The client's Pedicure is a future appointment, so it must not appear among the past
        // ones.
        Assert.DoesNotContain("Pedicure", past.Text);
    }

    [Fact]
    public void Services_AreGroupedByDepartmentWithPricesAndSearchNarrowsThem()
    {
        Tap(Start(), "SERVICES");
        var services = WaitFor(s => s.Page is ServiceList && s.Text.Contains("Haircut"), "the services");
        // Several Hair services share one department header, which must appear only once.
        Assert.Equal(1, services.Text.Split('\n').Count(l => l.Contains("-- HAIR | STARTS AT --")));
        Assert.Contains("Color | ", services.Text);
        Assert.Contains("85.00 and up", services.Text);
        Assert.Contains("-- NAILS | STARTS AT --", services.Text);
        Assert.DoesNotContain("Facial", services.Text);
        Screen.Search(Find<SearchBar>(services), "cut");
        // Searching "cut" must leave exactly one row.
        var found = WaitFor(s => !s.Text.Contains("Manicure"), "the search");
        Assert.Single(Find<ListView>(found).Items);
        Screen.Search(Find<SearchBar>(found), "perm");
        // "perm" matches no service, so the search is done once Haircut disappears.
        WaitFor(s => !s.Text.Contains("Haircut"), "no service found");
    }

    [Fact]
    public void Specials_ShowTheSitesSpecialsPage()
    {
        Tap(Start(), "SPECIALS");
        // "(web)" marks text shown in a web view; this is the page the site serves, flattened to
        // text.
        Assert.Contains("(web) This month's specials Color and cut: $110", WaitForPage<SpecialsPage>().Text);
    }

    [Fact]
    public void Events_ListComingEventsAndOpenTheChosenOne()
    {
        Tap(Start(), "EVENTS");
        var events = WaitFor(s => s.Page is EventsPage && s.Text.Contains("Holiday Open House"), "the events");
        Assert.Contains("Bridal Styling Workshop", events.Text);
        // This event is in the back end's data but must not be listed.
        Assert.DoesNotContain("Fall Color Night", events.Text);
        Screen.Pick(Find<ListView>(events), 0);
        var full = WaitForPage<EventFullPage>();
        // The full page's title is the event's date in long format, a week from today.
        Assert.Equal(DateTime.Today.AddDays(7).ToString("D"), full.Page.Title);
        Assert.Contains("Drinks, mini makeovers", full.Text);
    }

    [Fact]
    public void Loyalty_ShowsTheClientsPointsAndTheyMove()
    {
        var loyalty = OpenLoggedIn<LoyaltyPage>("LOYALTY", "kim@example.com", "secret4");
        // Only the lines made up entirely of digits are kept, which gives the page's three point
        // figures.
        Assert.Equal(new[] { "0", "0", "0" }, WaitForText("0").Text.Split('\n').Where(l => l.All(char.IsDigit) && l != "").ToArray());
        // Saving a review as the logged-in client earns 5 points, so the first two figures should
        // rise to 5 while the third stays at 0.
        WebRequests.SaveReview("Great", "Loved it", "5").Wait();
        Back();
        Tap(WaitForPage<MainMenu>(), "LOYALTY");
        var after = WaitFor(s => s.Page is LoyaltyPage && s.Text.Contains("5"), "the new points");
        Assert.Equal(new[] { "5", "5", "0" }, after.Text.Split('\n').Where(l => l.All(char.IsDigit) && l != "").ToArray());
    }

    [Fact]
    public void StaffBios_ListTheStaffAndOpenAFullBio()
    {
        Tap(Start(), "STAFF BIOS");
        var bios = WaitFor(s => s.Page is EmployeeBiosPage && s.Text.Contains("Alice Morgan"), "the bios");
        Assert.Contains("Dana Reyes", bios.Text);
        Screen.Pick(Find<ListView>(bios), 0);
        var full = WaitForPage<EmployeeFullBioPage>();
        Assert.Equal("Alice Morgan", full.Page.Title);
        Assert.Contains("Alice has cut and colored hair for twelve years and loves a bold change.", full.Text);
    }

    [Fact]
    public void Gallery_ShowsAGridOfImagesAndOpensOne()
    {
        Tap(Start(), "GALLERY");
        var gallery = WaitFor(s => s.Page is PhotoGalleryPage && s.Actions.Count == 4, "the gallery");
        // Thumbnails are asked for with the image id and tn=60.
        Assert.Contains("gallery2.png?id=G2&tn=60", gallery.Actions[1].caption);
        Screen.Tap(gallery.Actions[1].element);
        var photo = WaitForPage<PhotoViewPage>();
        Assert.Matches(@"\(image http://127\.0\.0\.1:\d+/sysanix/1042/gallery2\.png\?id=G2\)", photo.Text);
    }

    [Fact]
    public void GiftCertificates_OpenTheSitesGiftPage()
    {
        Tap(Start(), "GIFT CERTS");
        // By default the gift page opens in the outside browser, which the phone records in Did.
        WaitFor(s => Phone.Did.Contains("browser https://www.lorravio.com/lumen/GiftCertificatePop.aspx?id=app"), "the browser");

        Settings.SVSettings.UseInternalGiftWindow = true;
        Settings.loggedInClient = null;
        Tap(Screen.Now(), "GIFT CERTS");
        Fill(WaitForPage<LoginPage>(), "jane@example.com", "secret1");
        // The flag is set once more just before Login is tapped. The in-app gift page is then
        // expected, with the credentials in its query and the "@" encoded as %40.
        Settings.SVSettings.UseInternalGiftWindow = true;
        Tap(Screen.Now(), "(button) Login");
        Assert.Contains("GiftCertificatePop.aspx?id=app&e=jane%40example.com&p=secret1", WaitForPage<GiftSalesPage>().Text);
    }

    [Fact]
    public void ReferAFriend_AsksForNameAndEmailThenThanksWithPoints()
    {
        var referral = OpenLoggedIn<ReferralPage>("REFER FRIENDS", "jane@example.com", "secret1");
        Tap(referral, "Send Referral");
        Answer("Please enter a first name.", "OK");
        // The fields in order are first name, last name, phone, email and message; "max" is not a
        // valid email, so the email alert follows.
        Fill(referral, "Max", "Doe", "217-555-0190", "max", "See you there");
        Tap(referral, "Send Referral");
        Answer("Please enter an email address.", "OK");
        Fill(referral, null, null, null, "max@example.com");
        Tap(referral, "Send Referral");
        Answer("We have received your referral. \n\nYou have earned 20 loyalty points.", "OK");
    }

    [Fact]
    public void Reviews_ListViewAndAddOneWithItsRating()
    {
        var reviews = OpenLoggedIn<ReviewPage>("REVIEWS", "jane@example.com", "secret1");
        reviews = WaitForText("Best cut in town");
        // This review is in the back end's data but must not be shown in the list.
        Assert.DoesNotContain("Relaxing facial", reviews.Text);
        var list = Find<ListView>(reviews);
        Screen.Pick(list, OnUi(() => list.Items.FindIndex(r => ((ReviewRecord)r).Title == "Best cut in town")));
        Assert.Contains("Alice listened and nailed it.", WaitForPage<ReviewViewPage>().Text);
        Tap(Back(), "Add Review");
        var add = WaitForPage<ReviewAddPage>();
        Tap(add, "Save");
        Answer("You must enter a title and review.", "OK");
        // Actions 1 to 5 are the stars, so Actions[3] is the third star; tapping it should turn
        // three stars gold and leave two gray.
        Screen.Tap(add.Actions[3].element);
        Assert.Equal(new[] { "reviewsgoldstar.png", "reviewsgoldstar.png", "reviewsgoldstar.png", "reviewsgraystar.png", "reviewsgraystar.png" },
            Screen.Now().Actions.Skip(1).Take(5).Select(a => a.caption.Trim('(', ')')));
        Fill(add, "Lovely & quick", "Fast, friendly + fair");
        Tap(add, "Save");
        Answer("You have earned 5 loyalty points for this review.", "OK");
        var shown = WaitFor(s => s.Page is ReviewPage && s.Text.Contains("Lovely & quick"), "the new review");
        // After a review is saved, the Add Review button is hidden for the session. This depends
        // on ReviewAddedThisSession, which the base constructor resets.
        Assert.DoesNotContain("Add Review", shown.Text);
        var mine = OnUi(() => Find<ListView>(shown).Items.Cast<ReviewRecord>().First(r => r.Title == "Lovely & quick"));
        // The rating is the star count picked, held as text.
        Assert.Equal(("3", "Fast, friendly + fair", "Jane Doe"), (mine.Rating, mine.Text, mine.Name));
    }

    [Fact]
    public void SpinAndWin_PlaysOnceADayAndShowsTheRules()
    {
        var spin = OpenLoggedIn<SpinAndWin>("SPIN & WIN", "jane@example.com", "secret1");
        // The wheel is tapped through the BoxView laid over it.
        Screen.Tap(spin.Actions.First(a => a.element is BoxView).element);
        // A spin ends either with the win or lose image on the page or with a dialog; a "Winner!"
        // dialog is answered so it cannot block the next steps.
        var result = WaitFor(s => s.Text.Contains("wintext.png") || s.Text.Contains("losetext.png") || Phone.PendingDialog != null, "the spin");
        if (Phone.PendingDialog?.Title == "Winner!") Answer("You won: ", "OK");
        Back();
        Tap(WaitForPage<MainMenu>(), "SPIN & WIN");
        spin = WaitForPage<SpinAndWin>();
        Screen.Tap(spin.Actions.First(a => a.element is BoxView).element);
        // A second spin on the same day must be refused.
        Answer("You can only spin once per day.", "OK");
        Tap(spin, "OFFICIAL RULES");
        Assert.Contains("NO PURCHASE NECESSARY", WaitForPage<SpinRulesPage>().Text);
    }

    [Fact]
    public void Profile_SavesTheEditedFieldsAndDeletesTheAccount()
    {
        Tap(Start(), "(menutopprofile.png)");
        Answer("Profile Options", "Update Contact Info");
        LogIn("dora@example.com", "secret6");
        var profile = WaitForPage<ProfileDetails>();
        Assert.Contains("(entry) City: \"Springfield\"", profile.Text);
        // The first profile field is the phone; two fields are skipped by the nulls; then come the
        // street address and city.
        Fill(profile, "217-555-0150", null, null, "7 Pine Rd", "Decatur");
        Tap(profile, "Save Changes");
        Answer("Thank you for updating your information.", "OK");
        WaitForPage<MainMenu>();
        // Logging in again fetches a fresh client record, which proves the back end stored the
        // edits.
        Settings.AttemptLogin(null, "dora@example.com", "secret6").Wait();
        Assert.Equal(("217-555-0150", "7 Pine Rd", "Decatur"), (Settings.loggedInClient.Home, Settings.loggedInClient.Addr1, Settings.loggedInClient.City));

        Tap(Screen.Now(), "(menutopprofile.png)");
        Answer("Profile Options", "Update Contact Info");
        Tap(WaitForPage<ProfileDetails>(), "Delete Account");
        Answer("Are you sure?", "Yes");
        Answer("Your account has been removed.", "OK");
        Assert.Null(Settings.loggedInClient);
        // Once the account is deleted, the same credentials must fail.
        Assert.Equal("Invalid username or password", Settings.AttemptLogin(null, "dora@example.com", "secret6").Result);
    }

    [Fact]
    public void PurchaseHistory_ListsThePurchasesAndSearchNarrowsThem()
    {
        Tap(Start(), "(menutopprofile.png)");
        Answer("Profile Options", "View Retail History");
        LogIn("jane@example.com", "secret1");
        var history = WaitFor(s => s.Page is RetailHistoryPage && s.Text.Contains("Argan Oil Shampoo"), "the purchases");
        // The purchase date is shown in short format, 45 days ago.
        Assert.Contains($"Volume Mousse | {DateTime.Today.AddDays(-45):d}", history.Text);
        Screen.Search(Find<SearchBar>(history), "mousse");
        var found = WaitFor(s => !s.Text.Contains("Argan"), "the search");
        Assert.Single(Find<ListView>(found).Items);
    }

    [Fact]
    public void LogOff_ClearsTheStoredLogin()
    {
        OpenLoggedIn<LoyaltyPage>("LOYALTY", "jane@example.com", "secret1");
        Tap(Back(), "(menutopprofile.png)");
        Answer("Profile Options", "Log Off");
        Answer("You have been logged off.", "OK");
        // Logging off must leave an empty username in the stored login, so the next login-first
        // button opens LoginPage.
        Assert.Equal("", new Database().GetLoginInfo().Result.Username);
        Tap(Screen.Now(), "LOYALTY");
        WaitForPage<LoginPage>();
    }

    [Fact]
    public void CheckIn_ChecksInWithABookingTodayAndTellsWithout()
    {
        var start = OpenLoggedIn<CheckInStartPage>("(menutopcheckin.png)", "jane@example.com", "secret1");
        Tap(WaitForText("(checkinimhere.png)"), "(checkinimhere.png)");
        var checkIn = WaitForPage<ProfileDetails>();
        Assert.Equal("Client Check In", checkIn.Page.Title);
        // The client has a booking today, so checking in succeeds.
        Tap(checkIn, "(button) Check In");
        Answer("You have been checked in. Thank you.", "OK");

        Settings.AttemptLogin(null, "kim@example.com", "secret4").Wait();
        Tap(WaitForPage<MainMenu>(), "(menutopcheckin.png)");
        var none = WaitFor(s => s.Page is CheckInStartPage && s.Text.Contains("Could not find any appointments today"), "no appointments");
        Assert.DoesNotContain("(checkinimhere.png)", none.Text);
    }

    [Fact]
    public void ContactUs_DialsEmailsAndOpensTheLinks()
    {
        var menu = Start();
        // The contact options open as dialogs over the menu, so the same menu screen is tapped
        // three times.
        Tap(menu, "(menutopcontactus.png)");
        Answer("Contact Options", "Call Us");
        Answer("Which location do you want to call?", "200 Oak Ave, Shelbyville, IL");
        Tap(menu, "(menutopcontactus.png)");
        Answer("Contact Options", "Email Us");
        Answer("Which location do you want to email?", "100 Main St, Springfield, IL");
        Tap(menu, "(menutopcontactus.png)");
        var options = Answer("Contact Options", "Visit our Website");
        // The answered dialog keeps its buttons, which lets the test check the full list of
        // options.
        Assert.Equal(new[] { "Call Us", "Email Us", "Visit our Website", "Like us on Facebook", "Cancel" }, options.Buttons);
        WaitFor(s => Phone.Did.Contains("browser http://www.lumensalon.example/"), "the website");
        // Calls and emails made by the app are recorded in Phone.Did.
        Assert.Contains("dial 217-555-0200", Phone.Did);
        Assert.Contains("e-mail to main@lumensalon.example", Phone.Did);
    }

    [Fact]
    public void AppDisabled_ShowsTheDisabledPageOrMessage()
    {
        // The site id picks the back end's answer: 3099 must open the AppDisabled page, while 2077
        // must show the message and leave LoaderPage on screen.
        CustomSysaNix.CustomSysaNixId = 3099;
        OnUi(() => new App());
        Assert.Contains("no longer uses the mobile booking application services", WaitForPage<AppDisabled>().Text);

        CustomSysaNix.CustomSysaNixId = 2077;
        OnUi(() => new App());
        WaitForText("Findable Salon no longer uses the mobile booking application services");
        Assert.IsType<LoaderPage>(Screen.Now().Page);
    }

    [Fact]
    public void PushNote_ShowsAnAlertWithTheNote()
    {
        Start();
        // The note must appear in an alert titled "Notification". This relies on the base
        // constructor unsubscribing the previous LoaderPage, so that only the current app handles
        // the note.
        Screen.PushNote("Your stylist is running 10 minutes late");
        Assert.Equal("Notification", Answer("Your stylist is running 10 minutes late", "OK").Title);
    }

    [Fact]
    public void FindASalon_ReturnsTheMatchingSitesOrTheNoRowsMessage()
    {
        // The search is made straight against the back end, with no page involved.
        var found = (List<SalonRecord>)WebRequests.GetSalonList("riverton").Result.TaskObject;
        var salon = Assert.Single(found);
        Assert.Equal(("2077", "Findable Salon", "9 River Rd", false), (salon.ClientId, salon.Company, salon.Address, salon.IsCloud));
        // When nothing matches, the result carries the back end's message instead of a list.
        Assert.Equal("Could not find any companies matching your search terms.", WebRequests.GetSalonList("atlantis").Result.ErrorMessage);
    }

    [Fact]
    public void GenericBuild_StartsOnTheCounterPage()
    {
        // Id 0 starts the generic build, which shows the counter page instead of a salon menu.
        CustomSysaNix.CustomSysaNixId = 0;
        OnUi(() => new App());
        Tap(WaitForPage<MainPage>(), "Click me");
        Tap(WaitForText("Clicked 1 time"), "Clicked 1 time");
        WaitForText("Clicked 2 times");
        // Each click is also announced to the screen reader, which the phone records in Did.
        Assert.Contains("screen reader: Clicked 2 times", Phone.Did);
    }

    [Fact]
    public void CustomMenuArt_IsStoredAndUsedOnTheMenu()
    {
        Settings.SVSiteId = "1042";
        // The download is started on the UI thread, and the bounded wait checks that it still
        // completes there. Result.Result unwraps the task returned by DispatchAsync and then the
        // download's own task.
        var download = Phone.Ui.DispatchAsync(() => WebRequests.DownloadAllCustomImages());
        Assert.True(download.Wait(Patience), "the download started on the UI thread ends");
        var images = download.Result.Result;
        // The list has 15 entries, but only placements 1 and 8 come with stored image bytes.
        Assert.Equal(15, images.Count);
        var stored = new Database().GetAllCustomImages().Result.Where(i => i.ImageBytes != null).Select(i => i.ImagePlacementId);
        Assert.Equal(new[] { 1, 8 }, stored.OrderBy(i => i));
        var menu = Start();
        // APPOINTMENTS uses the downloaded art, while SERVICES has none and keeps its bundled
        // image. The base constructor clears custom images, so only this test sees them.
        Assert.Equal("APPOINTMENTS (image from stream)", menu.Find("APPOINTMENTS").caption);
        Assert.Equal("SERVICES (menuservices0.png)", menu.Find("SERVICES").caption);
    }

    [Fact]
    public void PagesNothingOpensYet_BuildAndRunTheirCode()
    {
        Start();
        // These pages are built directly on the UI thread, so their code runs even though no menu
        // button opens them.
        var map = OnUi(() => new MapPage("100 Main St, Springfield, IL 62701"));
        // The geocoding result gives the latitude as text.
        Assert.Equal("39.7990", ((LatLong)WebRequests.GetLatLong("100 Main St, Springfield, IL 62701").Result.TaskObject).Lat);
        Assert.Contains("(web) Open late Friday", Screen.Of(OnUi(() => new NotificationPage("<p>Open <b>late</b> Friday</p>"))).Text);
        Assert.IsType<CarouselView>(OnUi(() => ((ContentPage)new ImageGalleryPage()).Content));
    }
}
