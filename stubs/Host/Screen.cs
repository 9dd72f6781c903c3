// Stand-in for the phone's screen: the shown page as text, each element a person can act on numbered, and the
// taps, typing and picks a person makes on them (run on the UI thread).
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace QuadaLixHost;

public class Screen
{
    public Page Page { get; }
    public string Text { get; }
    /// <summary>What a person can act on, in the order numbered [1], [2], ...: the element and the words shown for it.</summary>
    public List<(Element element, string caption)> Actions { get; } = new();

    Screen(Page page)
    {
        Page = page;
        var text = new StringBuilder($"== {page?.Title} ==\n");
        if (page != null)
        {
            foreach (var item in page.ToolbarItems) text.AppendLine(Act(item, $"(toolbar) {item.Text}"));
            if (page is ContentPage content) Walk(content.Content, text);
        }
        Text = text.ToString();
    }

    /// <summary>How a page would show.</summary>
    public static Screen Of(Page page) => Phone.Ui.DispatchAsync(() => new Screen(page)).Result;

    /// <summary>What the phone shows now.</summary>
    public static Screen Now() => Phone.Ui.DispatchAsync(() => new Screen(Application.Current?.ShownPage)).Result;

    string Act(Element element, string caption)
    {
        Actions.Add((element, caption));
        return $"[{Actions.Count}] {caption}";
    }

    static bool Tappable(Element e) => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static IEnumerable<string> Texts(Element e)
    {
        if (e is VisualElement v && !v.IsVisible) yield break;
        if (e is Label { Text: { Length: > 0 } } label) yield return label.Text;
        if (e is TextCell { Text: { Length: > 0 } } cell) yield return cell.Text;
        foreach (var child in e.LogicalChildren)
            foreach (var t in Texts(child)) yield return t;
    }

    static string Html(string html) => Regex.Replace(Regex.Replace(html ?? "", "<[^>]+>", " "), @"\s+", " ").Trim();

    void Walk(Element e, StringBuilder text)
    {
        if (e == null || e is VisualElement { IsVisible: false }) return;
        string line = null;
        switch (e)
        {
            case Button b: line = Act(b, $"(button) {b.Text}"); break;
            case InputView input:
                var shown = input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text;
                line = Act(input, $"({input.GetType().Name.ToLower()}) {input.Placeholder}: \"{shown}\"");
                break;
            case EntryCell cell: line = Act(cell, $"(entry) {cell.Label} \"{cell.Text}\""); break;
            case Picker picker:
                line = Act(picker, $"(picker) {picker.ItemDisplayTexts.ElementAtOrDefault(picker.SelectedIndex) ?? "-"}: " +
                    string.Join(" ", picker.ItemDisplayTexts.Select((t, i) => $"({i}) {t}")));
                break;
            case DatePicker date: line = Act(date, $"(date) {date.Date:yyyy-MM-dd}"); break;
            // A phone list would show rows you can tap, but here rows get no action number. Each
            // row shows its item's index in list.Items, which is the number that pick takes. A row
            // whose BindingContext is not an item is printed between dashes.
            case ListView list:
                text.AppendLine(Act(list, "(list)"));
                var items = list.Items;
                foreach (var row in list.Rows)
                {
                    var texts = string.Join(" | ", Texts(row));
                    var index = items.IndexOf(row.BindingContext);
                    text.AppendLine(index >= 0 ? $"   ({index}) {texts}" : $"   -- {texts} --");
                }
                return;
            case WebView web:
                line = "(web) " + (web.Source is HtmlWebViewSource h ? Html(h.Html) : (web.Source as UrlWebViewSource)?.Url);
                break;
            case Image image:
                line = Tappable(image) ? Act(image, (string.Join(" ", Captions(image)) + $" ({image.Source})").Trim()) : $"(image {image.Source})";
                break;
            case Label label when Tappable(label): line = Act(label, label.Text); break;
            case Label label:
                // A label that shares a parent with a tappable image is skipped here. A phone
                // would show it on its own line, but here its text is printed as part of that
                // image's line.
                if (Captions(label).Any() || string.IsNullOrEmpty(label.Text)) return;
                line = label.Text;
                break;
            case View view when Tappable(view): line = Act(view, string.Join(" ", Texts(view))); break;
        }
        if (line != null) { text.AppendLine(line); return; }
        foreach (var child in e.LogicalChildren) Walk(child, text);
    }

    /// <summary>The labels beside a tappable image (a menu button's title): shown as the image's caption.</summary>
    static IEnumerable<string> Captions(View view)
    {
        var siblings = view.Parent?.LogicalChildren ?? new List<Element>();
        if (!siblings.OfType<Image>().Any(Tappable)) return Enumerable.Empty<string>();
        return view is Image ? siblings.OfType<Label>().Where(l => l.IsVisible).Select(l => l.Text) : new[] { "" };
    }

    public (Element element, string caption) Find(string words) =>
        Actions.FirstOrDefault(a => a.caption.Contains(words, StringComparison.OrdinalIgnoreCase));

    public Element this[int number] => Actions[number - 1].element;

    static void OnUi(Action action) => Phone.Ui.DispatchAsync(action).Wait();

    public static void Tap(Element e) => OnUi(() =>
    {
        switch (e)
        {
            case Button b: b.SendClicked(); break;
            case ToolbarItem t: t.SendClicked(); break;
            case View v: foreach (var tap in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) tap.SendTapped(v); break;
        }
    });

    public static void Type(Element e, string text) => OnUi(() =>
    {
        if (e is InputView input) input.Text = text;
        else if (e is EntryCell cell) cell.Text = text;
    });

    public static void Search(Element e, string text) => OnUi(() =>
    {
        var bar = (SearchBar)e;
        bar.Text = text;
        bar.OnSearchButtonPressed();
    });

    public static void Pick(Element e, int index) => OnUi(() =>
    {
        if (e is ListView list) list.SelectedItem = list.Items[index];
        else if (e is Picker picker) picker.SelectedIndex = index;
    });

    public static void Date(Element e, DateTime date) => OnUi(() => ((DatePicker)e).Date = date);

    public static void Back() => OnUi(() => Application.Current.ShownPage.SendBackButtonPressed());

    public static void PushNote(string note) => OnUi(() => MessagingCenter.Send((QuadaLix.App)Application.Current, "PushNote", note));
}
