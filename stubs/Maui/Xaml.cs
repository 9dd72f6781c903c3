// Stand-in for MAUI's XAML loading (Microsoft.Maui.Controls.Xaml): builds a page's tree from its XAML text at run time.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The option is ignored: this stub always parses XAML text at run time, whereas MAUI's
        /// Compile option turns XAML into code at build time.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions options) { }
    }

    public static class Extensions
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

        /// <summary>Fills <paramref name="view"/> from its XAML: children, properties, bindings, events
        /// (handled by the view's own methods) and x:Name entries for FindByName.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            var root = XDocument.Parse(xaml).Root;
            var names = new Dictionary<string, object>();
            if (view is Element element) element.NameScope = names;
            Apply(view, root, new Context(view, names));
            return view;
        }

        record Context(object Root, Dictionary<string, object> Names);

        static object Create(XElement node, Context context)
        {
            var type = ResolveType(node.Name, node);
            if (type == typeof(DataTemplate))
            {
                var content = node.Elements().First();
                var templateContext = context with { Names = null };
                return new DataTemplate(() => Create(content, templateContext));
            }
            var instance = Activator.CreateInstance(type);
            Apply(instance, node, context);
            return instance;
        }

        static void Apply(object target, XElement node, Context context)
        {
            foreach (var attribute in node.Attributes())
            {
                if (attribute.IsNamespaceDeclaration) continue;
                if (attribute.Name.NamespaceName == XamlNamespace)
                {
                    if (attribute.Name.LocalName == "Name" && context.Names != null) context.Names[attribute.Value] = target;
                    continue;
                }
                SetMember(target, attribute.Name.LocalName, attribute.Value, node, context);
            }
            foreach (var child in node.Elements())
            {
                var local = child.Name.LocalName;
                if (local.Contains('.'))
                {
                    var property = target.GetType().GetProperty(local[(local.IndexOf('.') + 1)..]);
                    var values = child.Elements().Select(e => Create(e, context)).ToList();
                    if (!property.CanWrite && property.GetValue(target) is IList list)
                        foreach (var value in values) list.Add(value);
                    else property.SetValue(target, values.Single());
                }
                else AddContent(target, Create(child, context));
            }
        }

        static void AddContent(object target, object child)
        {
            var name = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name
                ?? throw new InvalidOperationException(target.GetType().Name + " holds no content");
            var property = target.GetType().GetProperty(name);
            if (!property.CanWrite && property.GetValue(target) is IList list) list.Add(child);
            else property.SetValue(target, child);
        }

        static void SetMember(object target, string name, string text, XElement node, Context context)
        {
            var type = target.GetType();
            if (name.Contains('.'))
            {
                var owner = ResolveType(XName.Get(name[..name.IndexOf('.')], node.GetDefaultNamespace().NamespaceName), node);
                var setter = owner.GetMethod("Set" + name[(name.IndexOf('.') + 1)..], BindingFlags.Public | BindingFlags.Static);
                setter.Invoke(null, new[] { target, XamlConvert.To(text, setter.GetParameters()[1].ParameterType, name) });
                return;
            }
            var eventInfo = type.GetEvent(name);
            if (eventInfo != null)
            {
                var handler = context.Root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? throw new MissingMethodException(context.Root.GetType().Name, text);
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, context.Root, handler));
                return;
            }
            var property = type.GetProperty(name) ?? throw new MissingMemberException(type.Name, name);
            // Any other markup extension, such as {StaticResource ...}, is not resolved as MAUI
            // would; its text goes on to plain conversion below.
            if (text.StartsWith("{Binding"))
            {
                var binding = ParseBinding(text);
                if (typeof(BindingBase).IsAssignableFrom(property.PropertyType)) property.SetValue(target, binding);
                else ((BindableObject)target).SetBinding(name, binding);
                return;
            }
            property.SetValue(target, XamlConvert.To(text, property.PropertyType, name));
        }

        /// <summary>
        /// Only Path (named or bare) and Mode are read; MAUI also applies options such as
        /// Converter, StringFormat and Source, which are dropped here.
        /// </summary>
        static Binding ParseBinding(string text)
        {
            var binding = new Binding();
            foreach (var part in text.Trim('{', '}').Substring("Binding".Length).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = part.Split('=', 2, StringSplitOptions.TrimEntries);
                if (pair.Length == 1 || pair[0] == "Path") binding.Path = pair[^1];
                else if (pair[0] == "Mode") binding.Mode = Enum.Parse<BindingMode>(pair[1]);
            }
            return binding;
        }

        static Type ResolveType(XName name, XElement node)
        {
            var ns = name.NamespaceName;
            Type type;
            if (ns.StartsWith("clr-namespace:"))
            {
                var parts = ns.Substring("clr-namespace:".Length).Split(';');
                var assembly = parts.Length > 1 ? parts[1].Substring("assembly=".Length) : null;
                type = (assembly != null ? new[] { Assembly.Load(assembly) } : AppDomain.CurrentDomain.GetAssemblies())
                    .Select(a => a.GetType(parts[0] + "." + name.LocalName)).FirstOrDefault(t => t != null);
            }
            else type = typeof(Element).Assembly.GetType("Microsoft.Maui.Controls." + name.LocalName);
            return type ?? throw new TypeLoadException("XAML type not found: " + name);
        }
    }

    /// <summary>Turns XAML attribute text (or a bound value) into the type of the property it sets.</summary>
    public static class XamlConvert
    {
        /// <summary>
        /// Fixed numbers stand in for the named sizes, which MAUI resolves per platform.
        /// </summary>
        static readonly Dictionary<string, double> NamedFontSizes = new()
        {
            ["Micro"] = 10, ["Small"] = 12, ["Medium"] = 16, ["Large"] = 20,
        };

        public static object To(object value, Type type, string propertyName)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (!(value is string text)) text = Convert.ToString(value, CultureInfo.InvariantCulture);
            var invariant = CultureInfo.InvariantCulture;
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (propertyName == "FontSize" && NamedFontSizes.TryGetValue(text, out var size)) return size;
            if (type == typeof(Color)) return Color.Parse(text);
            if (type == typeof(DateTime)) return DateTime.Parse(text, invariant);
            var numbers = text.Split(',').Select(n => double.TryParse(n, NumberStyles.Float, invariant, out var d) ? d : double.NaN).ToArray();
            if (type == typeof(Thickness))
                return numbers.Length switch { 1 => new Thickness(numbers[0]), 2 => new Thickness(numbers[0], numbers[1]), _ => new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]) };
            if (type == typeof(Rect)) return new Rect(numbers[0], numbers[1], numbers[2], numbers[3]);
            if (type == typeof(CornerRadius)) return new CornerRadius(numbers[0]);
            if (type == typeof(LayoutOptions) || type == typeof(Keyboard))
                return type.GetField(text, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) ?? type.GetProperty(text).GetValue(null);
            var implicitFromString = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.GetParameters()[0].ParameterType == typeof(string));
            if (implicitFromString != null) return implicitFromString.Invoke(null, new object[] { text });
            return Convert.ChangeType(text, type, invariant);
        }
    }
}
