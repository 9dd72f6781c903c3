// Stand-in for MAUI's XAML build step (not served here): for each .xaml with x:Class, a partial class with a
// field for each x:Name (outside DataTemplates) and InitializeComponent(), which loads the XAML held in the assembly.
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace XamlGenerator
{
    /// <summary>
    /// In this stub, every element outside a clr-namespace becomes a Microsoft.Maui.Controls type.
    /// MAUI instead resolves its default XAML namespace to several CLR namespaces, such as
    /// Microsoft.Maui.Controls.Shapes.
    /// </summary>
    [Generator]
    public class XamlPageGenerator : IIncrementalGenerator
    {
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var pages = context.AdditionalTextsProvider
                .Where(file => file.Path.EndsWith(".xaml"))
                .Select((file, token) => (file.Path, Text: file.GetText(token)?.ToString()));
            context.RegisterSourceOutput(pages, (output, page) =>
            {
                var root = XDocument.Parse(page.Text).Root;
                var fullName = (string)root.Attribute(XName.Get("Class", XamlNamespace));
                if (fullName == null) return;
                var dot = fullName.LastIndexOf('.');
                var source = new StringBuilder();
                source.AppendLine("namespace " + fullName.Substring(0, dot) + " {");
                source.AppendLine("partial class " + fullName.Substring(dot + 1) + " {");
                var named = root.Descendants()
                    .Where(e => e.Attribute(XName.Get("Name", XamlNamespace)) != null)
                    .Where(e => !e.Ancestors().Any(a => a.Name.LocalName == "DataTemplate"))
                    .Select(e => (Name: (string)e.Attribute(XName.Get("Name", XamlNamespace)), Type: TypeName(e)))
                    .ToList();
                foreach (var field in named)
                    source.AppendLine($"private {field.Type} {field.Name};");
                source.AppendLine("private void InitializeComponent() {");
                source.AppendLine("global::Microsoft.Maui.Controls.Xaml.Extensions.LoadFromXaml(this, @\"" + page.Text.Replace("\"", "\"\"") + "\");");
                foreach (var field in named)
                    source.AppendLine($"{field.Name} = global::Microsoft.Maui.Controls.NameScopeExtensions.FindByName<{field.Type}>(this, \"{field.Name}\");");
                source.AppendLine("}}}");
                output.AddSource(fullName + ".xaml.g.cs", source.ToString());
            });
        }

        static string TypeName(XElement element)
        {
            var ns = element.Name.NamespaceName;
            if (ns.StartsWith("clr-namespace:"))
                return "global::" + ns.Substring("clr-namespace:".Length).Split(';')[0] + "." + element.Name.LocalName;
            return "global::Microsoft.Maui.Controls." + element.Name.LocalName;
        }
    }
}
