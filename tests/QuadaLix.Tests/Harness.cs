using System.Diagnostics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using QuadaLix;
using QuadaLixHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuadaLix.Tests;

/// <summary>Runs the app as the host does: the phone's device, the back-end stand-in on 127.0.0.1 (SYSANIX_SERVER),
/// a SQLite file of the tests' own, and the app's static state reset before each test.</summary>
public abstract class AppTest
{
    static readonly Process server;
    protected static readonly TimeSpan Patience = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Runs once per test process, before the first test starts.
    /// </summary>
    static AppTest()
    {
        // This must be set before anything reads the data folder. The process id keeps the folders
        // of concurrent runs apart.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "quadalix-tests-" + Environment.ProcessId));
        Phone.Install();
        server = Phone.StartServer();
        // Kill(true) also ends any processes the server started, so none outlive the test run.
        AppDomain.CurrentDomain.ProcessExit += (s, e) => server.Kill(true);
        App.ScreenWidth = 390;
        App.ScreenHeight = 844;
    }

    protected AppTest()
    {
        OnUi(() =>
        {
            // Unsubscribing the previous app's loader stops it from also receiving the next test's
            // push notes.
            if (Application.Current?.MainPage is LoaderPage loader) MessagingCenter.Unsubscribe<App, string>(loader, "PushNote");
            Settings.SVSiteId = Settings.SVWebFolder = Settings.CompanyName = "";
            Settings.IsCloud = Settings.ReviewAddedThisSession = Settings.CreditCardAddedThisSession = false;
            // Set to true so the special popup does not interrupt tests. The special-popup test
            // turns it off itself.
            Settings.SpecialsAlreadyShown = true;
            Settings.SVSettings = null;
            Settings.salonSpecials = null;
            Settings.salonLocations = null;
            Settings.loggedInClient = null;
            // Every test starts on this site unless it sets another id.
            CustomSysaNix.CustomSysaNixId = 1042;
            var database = new Database();
            database.ClearLoginDetails();
            database.UpdateAllCustomImages(new List<CustomImage>());
        });
        // Any dialog left open by an earlier test is answered with an empty choice, so it cannot
        // block this test.
        for (var dialog = Phone.PendingDialog; dialog != null; dialog = Phone.PendingDialog) dialog.Choose("");
    }

    protected static void OnUi(Action action) => Phone.Ui.DispatchAsync(action).Wait();
    protected static T OnUi<T>(Func<T> func) => Phone.Ui.DispatchAsync(func).Result;

    /// <summary>Waits (bounded) until the shown screen satisfies the condition.</summary>
    protected static Screen WaitFor(Func<Screen, bool> condition, string what)
    {
        var watch = Stopwatch.StartNew();
        var screen = Screen.Now();
        while (!condition(screen))
        {
            // Fails after Patience (15 s) and reports what the screen and any open dialog show.
            Assert.True(watch.Elapsed < Patience, $"waited for {what}; the screen shows:\n{screen.Text}\ndialog: {Phone.PendingDialog}");
            Thread.Sleep(50);
            screen = Screen.Now();
        }
        return screen;
    }

    protected static Screen WaitForText(string text) => WaitFor(s => s.Text.Contains(text), "\"" + text + "\"");

    protected static Screen WaitForPage<T>() where T : Page => WaitFor(s => s.Page is T, typeof(T).Name);

    /// <summary>Waits (bounded) for a raised dialog holding the text, and answers it.</summary>
    protected static Dialog Answer(string text, string button)
    {
        var watch = Stopwatch.StartNew();
        Dialog dialog;
        // Only unanswered dialogs count. The text is matched against the title, message and
        // buttons joined by spaces.
        while ((dialog = Phone.Dialogs.FirstOrDefault(d => !d.Answer.Task.IsCompleted && (d.Title + " " + d.Message + " " + string.Join(" ", d.Buttons)).Contains(text))) == null)
        {
            Assert.True(watch.Elapsed < Patience, $"waited for a dialog with \"{text}\"; pending: {Phone.PendingDialog}\n{Screen.Now().Text}");
            Thread.Sleep(50);
        }
        dialog.Choose(button);
        return dialog;
    }

    /// <summary>Starts the app as a person does and waits for the main menu.</summary>
    protected static Screen Start()
    {
        OnUi(() => new App());
        // The page type alone is not enough; the wait also needs the APPOINTMENTS button, which
        // shows the menu's buttons are loaded.
        return WaitFor(s => s.Page is MainMenu && s.Find("APPOINTMENTS").element != null, "the main menu");
    }

    protected static void Tap(Screen screen, string caption)
    {
        var element = screen.Find(caption).element;
        Assert.True(element != null, $"no \"{caption}\" to tap on:\n{screen.Text}");
        Screen.Tap(element);
    }

    protected static void Type(Screen screen, int number, string text) => Screen.Type(screen[number], text);

    /// <summary>Types into the page's text fields in the order shown; null leaves a field as it is.</summary>
    protected static void Fill(Screen screen, params string[] texts)
    {
        // The text indexes count only input fields and entry cells, so labels and buttons do not
        // shift them.
        var fields = screen.Actions.Where(a => a.element is InputView || a.element is EntryCell).ToList();
        for (var i = 0; i < texts.Length; i++)
            if (texts[i] != null) Screen.Type(fields[i].element, texts[i]);
    }

    protected static T Find<T>(Screen screen, int index = 0) where T : Element => screen.Actions.Select(a => a.element).OfType<T>().ElementAt(index);

    /// <summary>Taps a login-first menu button and logs in on the login page it opens; returns the page asked for.</summary>
    protected static Screen OpenLoggedIn<T>(string button, string email, string password) where T : Page
    {
        Tap(Start(), button);
        LogIn(email, password);
        return WaitForPage<T>();
    }

    /// <summary>Logs in on the login page that a login-first button opened.</summary>
    protected static void LogIn(string email, string password)
    {
        var login = WaitForPage<LoginPage>();
        Fill(login, email, password);
        Tap(login, "(button) Login");
    }

    protected static Screen Back()
    {
        Screen.Back();
        return Screen.Now();
    }
}
