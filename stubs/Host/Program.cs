// Stand-in for the phone: starts the back-end stand-in and the app, prints the shown page as text and reads one
// command a line from standard input (tap n, type n text, search n text, pick n i, date n yyyy-mm-dd, back,
// push text, quit). A dialog prints when raised; the next line answers it (a button's text or number).
using System.Globalization;
using QuadaLix;
using QuadaLixHost;

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
var server = Environment.GetEnvironmentVariable("SYSANIX_SERVER") == null ? Phone.StartServer(5080) : null;
try
{
    Phone.Say = Console.WriteLine;
    Phone.Install();
    App.ScreenWidth = 390;
    App.ScreenHeight = 844;
    await Microsoft.Maui.Dispatching.DispatcherExtensions.DispatchAsync(Phone.Ui, () => new App());
    var shown = PrintWhenStill("");
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var dialog = Phone.PendingDialog;
        if (dialog != null)
        {
            dialog.Choose(line);
            shown = PrintWhenStill(shown);
            continue;
        }
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) continue;
        if (words[0] == "quit") break;
        try
        {
            var screen = Screen.Now();
            switch (words[0])
            {
                case "tap": Screen.Tap(screen[int.Parse(words[1])]); break;
                case "type": Screen.Type(screen[int.Parse(words[1])], words.ElementAtOrDefault(2) ?? ""); break;
                case "search": Screen.Search(screen[int.Parse(words[1])], words.ElementAtOrDefault(2) ?? ""); break;
                case "pick": Screen.Pick(screen[int.Parse(words[1])], int.Parse(words[2])); break;
                case "date": Screen.Date(screen[int.Parse(words[1])], DateTime.ParseExact(words[2], "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
                case "back": Screen.Back(); break;
                case "push": Screen.PushNote(line.Trim().Substring(4).Trim()); break;
                default: Console.WriteLine("commands: tap n | type n text | search n text | pick n i | date n yyyy-mm-dd | back | push text | quit"); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is InvalidCastException)
        {
            Console.WriteLine("?? " + e.Message);
        }
        shown = PrintWhenStill(shown);
    }
}
finally
{
    server?.Kill(true);
}

// Prints the screen once it has stayed the same for a moment (or a dialog waits for an answer).
static string PrintWhenStill(string shown)
{
    var last = Screen.Now().Text;
    var stillSince = DateTime.Now;
    var deadline = DateTime.Now.AddSeconds(20);
    while (DateTime.Now - stillSince < TimeSpan.FromMilliseconds(500) && DateTime.Now < deadline && Phone.PendingDialog == null)
    {
        Thread.Sleep(50);
        var now = Screen.Now().Text;
        if (now != last) { last = now; stillSince = DateTime.Now; }
    }
    if (Phone.PendingDialog == null || last != shown) Console.Write(last);
    return last;
}
