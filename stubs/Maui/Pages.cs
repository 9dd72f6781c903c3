// Stand-in for MAUI's pages, navigation, application, dialogs, Device and MessagingCenter: only what the app uses.
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task PopToRootAsync();
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
    }

    public class Page : VisualElement
    {
        /// <summary>The one hook through which every DisplayAlert and DisplayActionSheet reaches the host:
        /// (title, message, buttons) to the button chosen. Unset, the last button (cancel) is taken.</summary>
        public static Func<string, string, string[], Task<string>> Dialogs;

        public Page() { ToolbarItems = new ElementCollection<ToolbarItem>(this); }

        /// <summary>Pages pushed before this page is in a NavigationPage: pushed when it is put in one, as MAUI does.</summary>
        internal readonly List<Page> PendingPushes = new();

        public string Title { get; set; }
        public Thickness Padding { get; set; }
        public IList<ToolbarItem> ToolbarItems { get; }
        public INavigation Navigation => new PageNavigation(this);

        protected virtual void OnAppearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        internal virtual void SendAppearing() => OnAppearing();

        /// <summary>The device's back button: asks the shown page first, then pops it.</summary>
        public bool SendBackButtonPressed()
        {
            if (this is NavigationPage nav) return nav.CurrentPage.SendBackButtonPressed();
            if (OnBackButtonPressed()) return true;
            var navigation = Navigation;
            if (navigation.NavigationStack.Count > 1) navigation.PopAsync();
            else if (navigation.ModalStack.Count > 0) navigation.PopModalAsync();
            else return false;
            return true;
        }

        static Task<string> Ask(string title, string message, params string[] buttons)
        {
            buttons = buttons.Where(b => b != null).ToArray();
            return Dialogs != null ? Dialogs(title, message, buttons) : Task.FromResult(buttons.LastOrDefault());
        }

        public Task DisplayAlert(string title, string message, string cancel) => Ask(title, message, cancel);

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel) =>
            await Ask(title, message, accept, cancel) == accept;

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons) =>
            Ask(title, null, buttons.Append(destruction).Append(cancel).ToArray());

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page>(this);
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View content;
        public View Content { get => content; set => SetChild(ref content, value); }
    }

    public class NavigationPage : Page
    {
        readonly List<Page> stack = new();

        public NavigationPage(Page root)
        {
            Push(root);
            foreach (var page in root.PendingPushes) Push(page);
            root.PendingPushes.Clear();
        }

        public Color BarBackgroundColor { get; set; }
        public Color BarTextColor { get; set; }
        public Page CurrentPage => stack[^1];
        public Page RootPage => stack[0];
        internal IReadOnlyList<Page> Stack => stack;

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.AttachedValues["HasNavigationBar"] = value;
        public static void SetHasBackButton(BindableObject page, bool value) => page.AttachedValues["HasBackButton"] = value;

        internal override void SendAppearing() => CurrentPage.SendAppearing();

        internal void Push(Page page)
        {
            stack.Add(page);
            page.Parent = this;
        }

        internal Page Pop()
        {
            if (stack.Count < 2) return null;
            var page = CurrentPage;
            stack.RemoveAt(stack.Count - 1);
            page.Parent = null;
            CurrentPage.SendAppearing();
            return page;
        }

        internal void PopToRoot()
        {
            while (stack.Count > 1) stack.RemoveAt(stack.Count - 1);
            CurrentPage.SendAppearing();
        }
    }

    class PageNavigation : INavigation
    {
        readonly Page page;
        public PageNavigation(Page page) { this.page = page; }

        NavigationPage NavigationPage
        {
            get
            {
                for (Element e = page; e != null; e = e.Parent)
                    if (e is NavigationPage nav) return nav;
                return null;
            }
        }

        static List<Page> Modals => Application.Current.Modals;

        public IReadOnlyList<Page> NavigationStack => NavigationPage?.Stack ?? new[] { page };

        public IReadOnlyList<Page> ModalStack => Modals;

        public Task PushAsync(Page page) => PushAsync(page, true);

        public Task PushAsync(Page page, bool animated)
        {
            if (NavigationPage == null)
            {
                if (Application.Current.ShownRoot == this.page) throw new InvalidOperationException("PushAsync is not supported globally, please use a NavigationPage.");
                this.page.PendingPushes.Add(page);
                return Task.CompletedTask;
            }
            // Only the pushed page gets Appearing, while MAUI also raises Disappearing on the page
            // it covers. The animated flag is ignored and the task is already complete when
            // returned, where MAUI's task completes once the push is done.
            NavigationPage.Push(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => Task.FromResult(NavigationPage?.Pop());

        public Task PopToRootAsync()
        {
            NavigationPage.PopToRoot();
            return Task.CompletedTask;
        }

        public Task PushModalAsync(Page page)
        {
            Modals.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            if (Modals.Count == 0) return Task.FromResult<Page>(null);
            var top = Modals[^1];
            Modals.RemoveAt(Modals.Count - 1);
            Application.Current.ShownRoot.SendAppearing();
            return Task.FromResult(top);
        }
    }

    public class Application : Element
    {
        Page mainPage;
        internal readonly List<Page> Modals = new();

        public Application() { Current = this; }

        public static Application Current { get; private set; }
        public IDispatcher Dispatcher => Dispatching.Dispatcher.Main;

        public Page MainPage
        {
            get => mainPage;
            set { mainPage = value; Modals.Clear(); value?.SendAppearing(); }
        }

        internal Page ShownRoot => Modals.Count > 0 ? Modals[^1] : mainPage;

        /// <summary>The page a person sees: the top modal page or the main page, inside its NavigationPage.</summary>
        public Page ShownPage => ShownRoot is NavigationPage nav ? nav.CurrentPage : ShownRoot;
    }

    public static class Device
    {
        public static string RuntimePlatform => DeviceInfo.Platform.ToString();

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var timer = Dispatching.Dispatcher.Main.CreateTimer();
            timer.Interval = interval;
            timer.Tick += (s, e) => { if (!callback()) timer.Stop(); };
            timer.Start();
        }
    }

    public static class MessagingCenter
    {
        static readonly List<(object subscriber, string message, Type sender, Type args, Delegate callback)> subscriptions = new();

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            // The source argument is ignored, so a subscriber gets matching messages from any
            // sender, while MAUI delivers only those from that source. Subscribers are also held
            // by strong references here, where MAUI holds them weakly.
            lock (subscriptions) subscriptions.Add((subscriber, message, typeof(TSender), typeof(TArgs), callback));
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            lock (subscriptions) subscriptions.RemoveAll(s => s.subscriber == subscriber && s.message == message && s.sender == typeof(TSender) && s.args == typeof(TArgs));
        }

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            List<Delegate> callbacks;
            lock (subscriptions)
                callbacks = subscriptions.Where(s => s.message == message && s.sender == typeof(TSender) && s.args == typeof(TArgs)).Select(s => s.callback).ToList();
            foreach (Action<TSender, TArgs> callback in callbacks) callback(sender, args);
        }
    }

    public interface IConfigPlatform { }
    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public PlatformElementConfiguration(TElement element) { Element = element; }
        public TElement Element { get; }
    }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration
{
    public sealed class iOS : IConfigPlatform { }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static void SetUseSafeArea(IPlatformElementConfiguration<PlatformConfiguration.iOS, Controls.Page> config, bool value) =>
            config.Element.AttachedValues["UseSafeArea"] = value;
    }
}
