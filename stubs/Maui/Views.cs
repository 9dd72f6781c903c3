// Stand-in for MAUI's controls (Microsoft.Maui.Controls): only the types and members the app uses; nothing is drawn.
using System.Collections;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls
{
    public enum StackOrientation { Vertical, Horizontal }
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum TableIntent { Menu, Settings, Form, Data }
    public enum ToolbarItemOrder { Default, Primary, Secondary }

    public struct LayoutOptions
    {
        /// <summary>
        /// Alignment is text such as "Start" here, where MAUI's LayoutOptions holds a
        /// LayoutAlignment value.
        /// </summary>
        public string Alignment { get; }
        public bool Expands { get; }
        LayoutOptions(string alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public static readonly LayoutOptions Start = new("Start", false), Center = new("Center", false),
            End = new("End", false), Fill = new("Fill", false), StartAndExpand = new("Start", true),
            CenterAndExpand = new("Center", true), EndAndExpand = new("End", true), FillAndExpand = new("Fill", true);
    }

    public class VisualElement : Element
    {
        /// <summary>
        /// These are plain auto-properties that raise no change notification, where MAUI backs them
        /// with bindable properties that raise PropertyChanged.
        /// </summary>
        public bool IsVisible { get; set; } = true;
        public Color BackgroundColor { get; set; }
        public double Opacity { get; set; } = 1;
        public double WidthRequest { get; set; } = -1;
        public double HeightRequest { get; set; } = -1;
        /// <summary>
        /// Always returns true and moves no focus, while MAUI's Focus reports whether the element
        /// actually took focus.
        /// </summary>
        public bool Focus() => true;
    }

    public class View : VisualElement
    {
        public Thickness Margin { get; set; }
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public IList<GestureRecognizer> GestureRecognizers { get; } = new List<GestureRecognizer>();
    }

    public class GestureRecognizer : Element { }

    public class TappedEventArgs : EventArgs { }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<TappedEventArgs> Tapped;
        /// <summary>A tap on the view that holds this recognizer: the view is the sender, as in MAUI.</summary>
        public void SendTapped(View sender) => Tapped?.Invoke(sender, new TappedEventArgs());
    }

    public class Label : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public FontAttributes FontAttributes { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
        public TextDecorations TextDecorations { get; set; }
        public Thickness Padding { get; set; }
    }

    public class Button : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public Color BorderColor { get; set; }
        public double BorderWidth { get; set; }
        public int CornerRadius { get; set; }
        public double FontSize { get; set; } = 14;
        public FontAttributes FontAttributes { get; set; }
        public Thickness Padding { get; set; }
        public event EventHandler Clicked;
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
        public Color Color { get; set; }
    }

    public class BoxView : View
    {
        public Color Color { get; set; }
        public CornerRadius CornerRadius { get; set; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public string OldTextValue { get; }
        public string NewTextValue { get; }
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
    }

    public class InputView : View
    {
        string text;
        public string Text
        {
            get => text;
            set
            {
                if (text == value) return;
                var old = text;
                text = value;
                OnPropertyChanged();
                TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
            }
        }
        public string Placeholder { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class Entry : InputView
    {
        public bool IsPassword { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
    }

    public class Editor : InputView { }

    public class SearchBar : InputView
    {
        public event EventHandler SearchButtonPressed;
        public void OnSearchButtonPressed() => SearchButtonPressed?.Invoke(this, EventArgs.Empty);
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateTime OldDate { get; }
        public DateTime NewDate { get; }
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate) { OldDate = oldDate; NewDate = newDate; }
    }

    public class DatePicker : View
    {
        DateTime date = DateTime.Today;
        public DateTime Date
        {
            get => date;
            // Any date is stored as given and no PropertyChanged is raised, while MAUI coerces
            // Date into the MinimumDate to MaximumDate range and notifies bindings.
            set
            {
                if (date == value) return;
                var old = date;
                date = value;
                DateSelected?.Invoke(this, new DateChangedEventArgs(old, value));
            }
        }
        public DateTime MinimumDate { get; set; } = new DateTime(1900, 1, 1);
        public Color TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public class Picker : View
    {
        IList itemsSource;
        public IList ItemsSource { get => itemsSource; set { itemsSource = value; SelectedIndex = -1; } }
        public BindingBase ItemDisplayBinding { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Any index is stored unchecked, while MAUI clamps SelectedIndex to the range from -1 to
        /// the last item and raises SelectedIndexChanged.
        /// </summary>
        public int SelectedIndex { get; set; } = -1;
        public object SelectedItem
        {
            get => itemsSource != null && SelectedIndex >= 0 && SelectedIndex < itemsSource.Count ? itemsSource[SelectedIndex] : null;
            set => SelectedIndex = itemsSource?.IndexOf(value) ?? -1;
        }
        /// <summary>What the picker shows for each item: ItemDisplayBinding's value, else the item's text.</summary>
        public IEnumerable<string> ItemDisplayTexts =>
            (itemsSource ?? new object[0]).Cast<object>().Select(i => (ItemDisplayBinding as Binding)?.GetValue(i)?.ToString() ?? i?.ToString());
    }

    [ContentProperty("Content")]
    public class ContentView : View
    {
        View content;
        public View Content { get => content; set => SetChild(ref content, value); }
        public Thickness Padding { get; set; }
    }

    public class Frame : ContentView
    {
        public Color BorderColor { get; set; }
        public float CornerRadius { get; set; } = -1;
        public bool HasShadow { get; set; } = true;
    }

    public class ScrollView : ContentView { }

    public class WebViewSource
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
    }

    public class WebView : View
    {
        public WebViewSource Source { get; set; }
    }

    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
        public static implicit operator ImageSource(string source) =>
            source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http") ? FromUri(uri) : FromFile(source);
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public override string ToString() => File;
    }

    public class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
        public override string ToString() => Uri?.ToString();
    }

    public class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }
        public override string ToString() => "image from stream";
    }

    public class Image : View
    {
        public ImageSource Source { get; set; }
        public Aspect Aspect { get; set; }
    }

    public class DataTemplate
    {
        readonly Func<object> loadTemplate;
        public DataTemplate(Func<object> loadTemplate) { this.loadTemplate = loadTemplate; }
        /// <summary>Makes the template's content anew.</summary>
        public object CreateContent() => loadTemplate();
    }

    public class Cell : Element { }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;
        public View View { get => view; set => SetChild(ref view, value); }
    }

    public class TextCell : Cell
    {
        public string Text { get; set; }
    }

    public class EntryCell : Cell
    {
        string text;
        public string Text { get => text; set { if (text == value) return; text = value; OnPropertyChanged(); } }
        public string Label { get; set; }
        public Color LabelColor { get; set; }
        public string Placeholder { get; set; }
        public Keyboard Keyboard { get; set; } = Keyboard.Default;
        public TextAlignment HorizontalTextAlignment { get; set; }
    }

    [ContentProperty("Root")]
    public class TableView : View
    {
        TableRoot root;
        public TableRoot Root { get => root; set => SetChild(ref root, value); }
        public TableIntent Intent { get; set; }
    }

    [ContentProperty("Sections")]
    public class TableRoot : Element
    {
        public TableRoot() { Sections = new ElementCollection<TableSection>(this); }
        public IList<TableSection> Sections { get; }
    }

    [ContentProperty("Cells")]
    public class TableSection : Element
    {
        public TableSection() { Cells = new ElementCollection<Cell>(this); }
        public string Title { get; set; }
        public IList<Cell> Cells { get; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public object SelectedItem { get; }
        public int SelectedItemIndex { get; }
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) { SelectedItem = selectedItem; SelectedItemIndex = selectedItemIndex; }
    }

    public class ListView : View
    {
        IEnumerable itemsSource;
        DataTemplate itemTemplate;
        object selectedItem;
        readonly List<Cell> rows = new();

        /// <summary>
        /// Rows are built at once, only when ItemsSource or ItemTemplate is set, so
        /// IsGroupingEnabled, GroupHeaderTemplate and GroupDisplayBinding take effect only if set
        /// before them, and later changes inside the collection are not followed; MAUI creates
        /// cells on demand and tracks INotifyCollectionChanged sources.
        /// </summary>
        public IEnumerable ItemsSource { get => itemsSource; set { itemsSource = value; MakeRows(); } }
        public DataTemplate ItemTemplate { get => itemTemplate; set { itemTemplate = value; MakeRows(); } }
        public DataTemplate GroupHeaderTemplate { get; set; }
        public BindingBase GroupDisplayBinding { get; set; }
        public bool IsGroupingEnabled { get; set; }
        public int RowHeight { get; set; } = -1;
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                if (Equals(selectedItem, value)) return;
                selectedItem = value;
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(value, Items.IndexOf(value)));
            }
        }

        /// <summary>The cells made from the templates, group headers included, in the order they are shown.</summary>
        public IReadOnlyList<Cell> Rows => rows;

        /// <summary>The items a person can select (group headers are not items).</summary>
        public List<object> Items => rows.Where(r => !headers.Contains(r)).Select(r => r.BindingContext).ToList();

        readonly HashSet<Cell> headers = new();

        void MakeRows()
        {
            foreach (var row in rows) RemoveLogicalChild(row);
            rows.Clear();
            headers.Clear();
            if (itemsSource == null) return;
            foreach (var item in itemsSource)
            {
                if (IsGroupingEnabled)
                {
                    var header = GroupHeaderTemplate?.CreateContent() as Cell
                        ?? new TextCell { Text = (GroupDisplayBinding as Binding)?.GetValue(item)?.ToString() };
                    headers.Add(header);
                    AddRow(header, item);
                    foreach (var child in (IEnumerable)item) AddRow(MakeCell(child), child);
                }
                else AddRow(MakeCell(item), item);
            }
        }

        Cell MakeCell(object item) => itemTemplate?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };

        void AddRow(Cell cell, object item)
        {
            rows.Add(cell);
            AddLogicalChild(cell);
            cell.BindingContext = item;
        }
    }

    public class CarouselView : View
    {
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
    }

    public class ToolbarItem : Element
    {
        public string Text { get; set; }
        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
        public event EventHandler Clicked;
        public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    [ContentProperty("Children")]
    public class Layout : View
    {
        public Layout() { Children = new ElementCollection<View>(this); }
        public IList<View> Children { get; }
        public Thickness Padding { get; set; }
        public bool IsClippedToBounds { get; set; }
    }

    public class StackLayout : Layout
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; }
    }

    public class VerticalStackLayout : StackLayout { }

    public class AbsoluteLayout : Layout
    {
        public const double AutoSize = -1;
        public static void SetLayoutBounds(BindableObject bindable, Rect bounds) => bindable.AttachedValues["LayoutBounds"] = bounds;
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.AttachedValues["LayoutFlags"] = flags;
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public class Grid : Layout
    {
        public List<RowDefinition> RowDefinitions { get; } = new();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new();
        public double RowSpacing { get; set; }
        public double ColumnSpacing { get; set; }

        public void Add(View view, int column = 0, int row = 0)
        {
            SetColumn(view, column);
            SetRow(view, row);
            Children.Add(view);
        }

        public static void SetRow(BindableObject bindable, int row) => bindable.AttachedValues["Row"] = row;
        public static void SetColumn(BindableObject bindable, int column) => bindable.AttachedValues["Column"] = column;
    }

    public enum SemanticHeadingLevel { None, Level1, Level2, Level3, Level4, Level5, Level6, Level7, Level8, Level9 }

    public static class SemanticProperties
    {
        public static void SetDescription(BindableObject bindable, string value) => bindable.AttachedValues["Description"] = value;
        public static void SetHint(BindableObject bindable, string value) => bindable.AttachedValues["Hint"] = value;
        public static void SetHeadingLevel(BindableObject bindable, SemanticHeadingLevel value) => bindable.AttachedValues["HeadingLevel"] = value;
    }
}
