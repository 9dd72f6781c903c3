// Stand-in for MAUI's element tree: BindableObject, Element, bindings and name scopes, written from the app's calls.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Xaml;

namespace Microsoft.Maui.Controls
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
    }

    public class Binding : BindingBase
    {
        public string Path { get; set; }
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default) { Path = path; Mode = mode; }

        /// <summary>Reads the path (dotted properties, "." for the source itself) from a source object.</summary>
        internal object GetValue(object source)
        {
            if (string.IsNullOrEmpty(Path) || Path == ".") return source;
            foreach (var part in Path.Split('.'))
            {
                if (source == null) return null;
                // A part that is not a public property gives null here, and so does the rest of
                // the path. This includes an indexer step such as Items[0], which MAUI paths
                // accept.
                source = source.GetType().GetProperty(part)?.GetValue(source);
            }
            return source;
        }

        internal void SetValue(object source, object value)
        {
            var parts = Path.Split('.');
            for (int i = 0; i < parts.Length - 1 && source != null; i++)
                source = source.GetType().GetProperty(parts[i])?.GetValue(source);
            var property = source?.GetType().GetProperty(parts[^1]);
            if (property != null && property.CanWrite)
                property.SetValue(source, XamlConvert.To(value, property.PropertyType, property.Name));
        }
    }

    public class ContentPropertyAttribute : Attribute
    {
        public string Name { get; }
        public ContentPropertyAttribute(string name) { Name = name; }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        object bindingContext;
        bool bindingContextSet;
        bool applyingBindings;
        readonly List<(PropertyInfo target, Binding binding)> bindings = new();
        internal readonly Dictionary<string, object> AttachedValues = new();

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => bindingContext;
            set { bindingContextSet = value != null; ChangeBindingContext(value); }
        }

        internal void InheritBindingContext(object value)
        {
            if (!bindingContextSet) ChangeBindingContext(value);
        }

        void ChangeBindingContext(object value)
        {
            if (ReferenceEquals(bindingContext, value)) return;
            bindingContext = value;
            ApplyBindings();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>Binds a property of this object, named as in the XAML, to a path of its BindingContext.</summary>
        public void SetBinding(string propertyName, Binding binding)
        {
            bindings.Add((GetType().GetProperty(propertyName), binding));
            ApplyBindings();
        }

        void ApplyBindings()
        {
            applyingBindings = true;
            try
            {
                // Values reach the targets only here, when a binding is added or the binding
                // context changes. Unlike in MAUI, a PropertyChanged raised by the source object
                // does not update them.
                foreach (var (target, binding) in bindings)
                    target.SetValue(this, XamlConvert.To(binding.GetValue(bindingContext), target.PropertyType, target.Name));
            }
            finally { applyingBindings = false; }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (!applyingBindings && bindingContext != null)
                foreach (var (target, binding) in bindings)
                    if (target.Name == propertyName && binding.Mode == BindingMode.TwoWay)
                        binding.SetValue(bindingContext, target.GetValue(this));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ElementEventArgs : EventArgs
    {
        public Element Element { get; }
        public ElementEventArgs(Element element) { Element = element; }
    }

    public class Element : BindableObject
    {
        readonly List<Element> logicalChildren = new();
        internal Dictionary<string, object> NameScope;

        public Guid Id { get; } = Guid.NewGuid();
        public Element Parent { get; internal set; }
        public event EventHandler<ElementEventArgs> ChildAdded;

        /// <summary>The children in tree order, as the host walks them.</summary>
        public IReadOnlyList<Element> LogicalChildren => logicalChildren;

        internal void AddLogicalChild(Element child)
        {
            if (child == null) return;
            logicalChildren.Add(child);
            child.Parent = this;
            child.InheritBindingContext(BindingContext);
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child != null && logicalChildren.Remove(child)) child.Parent = null;
        }

        internal void SetChild<T>(ref T field, T value) where T : Element
        {
            RemoveLogicalChild(field);
            field = value;
            AddLogicalChild(value);
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in logicalChildren) child.InheritBindingContext(BindingContext);
            base.OnBindingContextChanged();
        }
    }

    /// <summary>A collection whose items are logical children of its owner.</summary>
    public class ElementCollection<T> : Collection<T>
    {
        readonly Element owner;
        public ElementCollection(Element owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            owner.AddLogicalChild(item as Element);
        }

        protected override void RemoveItem(int index)
        {
            owner.RemoveLogicalChild(this[index] as Element);
            base.RemoveItem(index);
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e.NameScope != null)
                    return e.NameScope.TryGetValue(name, out var found) ? (T)found : default;
            return default;
        }
    }
}
