// Stand-in for the phone's platform: the device Essentials talks to (dialer, e-mail, browser, screen reader,
// device info), the dialogs the pages raise, the UI thread, and the back-end stand-in the app is pointed at.
using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;

namespace QuadaLixHost;

public class Dialog
{
    public string Title, Message;
    public string[] Buttons;
    public readonly TaskCompletionSource<string> Answer = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public override string ToString() =>
        $"!! {Title}: {Message}  " + string.Join(" ", Buttons.Select((b, i) => $"({i + 1}) {b}"));

    /// <summary>Answers with a button's text or its number.</summary>
    public void Choose(string choice)
    {
        var button = int.TryParse(choice, out var n) && n >= 1 && n <= Buttons.Length ? Buttons[n - 1]
            : Buttons.FirstOrDefault(b => string.Equals(b, choice.Trim(), StringComparison.OrdinalIgnoreCase)) ?? Buttons.Last();
        Answer.TrySetResult(button);
    }
}

public class Phone : IPhoneDialer, IEmail, IBrowser, ISemanticScreenReader, IDeviceInfo
{
    static readonly object sync = new();
    static readonly List<string> did = new();
    static readonly Queue<Dialog> dialogs = new();

    /// <summary>Where what the phone did and the dialogs it raised are written (the host: standard output).</summary>
    public static Action<string> Say = _ => { };

    /// <summary>What the phone did: calls, e-mails, pages opened, announcements.</summary>
    public static List<string> Did { get { lock (sync) return did.ToList(); } }

    public static Dialog PendingDialog { get { lock (sync) return dialogs.FirstOrDefault(d => !d.Answer.Task.IsCompleted); } }

    public static List<Dialog> Dialogs { get { lock (sync) return dialogs.ToList(); } }

    public static IDispatcher Ui => Dispatcher.Main;

    /// <summary>Gives Essentials this device, through each class's own SetDefault, and hands the pages' dialogs to the host.</summary>
    public static void Install()
    {
        var phone = new Phone();
        SetDefault(typeof(PhoneDialer), phone);
        SetDefault(typeof(Email), phone);
        SetDefault(typeof(Browser), phone);
        SetDefault(typeof(SemanticScreenReader), phone);
        typeof(DeviceInfo).GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { phone });
        Page.Dialogs = (title, message, buttons) =>
        {
            var dialog = new Dialog { Title = title, Message = message, Buttons = buttons };
            lock (sync) dialogs.Enqueue(dialog);
            Say(dialog.ToString());
            return dialog.Answer.Task;
        };
    }

    static void SetDefault(Type type, object implementation) =>
        type.GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { implementation });

    static void Record(string what)
    {
        lock (sync) did.Add(what);
        Say(">> " + what);
    }

    /// <summary>Starts the back-end stand-in on 127.0.0.1 at a free port and points the app at it (SYSANIX_SERVER).</summary>
    public static Process StartServer(int port = 0)
    {
        if (port == 0)
        {
            var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }
        var baseDir = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
        var root = new DirectoryInfo(baseDir);
        while (!File.Exists(Path.Combine(root.FullName, "QuadaLix.sln"))) root = root.Parent;
        var configuration = new DirectoryInfo(baseDir).Parent.Name;
        var dll = Path.Combine(root.FullName, "stubs", "Server", "bin", configuration, "net10.0", "SysaNixServer.dll");
        var url = $"http://127.0.0.1:{port}";
        var server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {url}") { RedirectStandardOutput = true, UseShellExecute = false });
        server.OutputDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine("[server] " + e.Data); };
        server.BeginOutputReadLine();
        Environment.SetEnvironmentVariable("SYSANIX_SERVER", url);
        using var http = new HttpClient();
        for (var tries = 0; tries < 100 && !server.HasExited; tries++)
        {
            try { http.GetAsync(url + "/sysanix/0/ping").Wait(); return server; }
            catch { Thread.Sleep(100); }
        }
        throw new TimeoutException("the server stand-in did not start");
    }

    // IPhoneDialer
    public bool IsSupported => true;
    public void Open(string number) => Record("dial " + number);

    // IEmail
    public bool IsComposeSupported => true;
    public Task ComposeAsync(EmailMessage message)
    {
        Record("e-mail to " + string.Join(", ", message?.To ?? new List<string>()));
        return Task.CompletedTask;
    }

    // IBrowser
    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
    {
        Record("browser " + uri);
        return Task.FromResult(true);
    }

    // ISemanticScreenReader
    public void Announce(string text) => Record("screen reader: " + text);

    // IDeviceInfo: a phone of 390 x 844 points
    public string Model => "QuadaLix Host";
    public string Manufacturer => "Console";
    public string Name => "Phone";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Virtual;
}
