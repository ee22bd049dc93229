// Stand-in for Xamarin.Forms (the package is not served here): bindable objects and properties, bindings and their conversions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        BindableProperty(string name, Type returnType, Type declaringType, object defaultValue, BindingMode mode, ValidateValueDelegate validate, BindingPropertyChangedDelegate changed)
        {
            PropertyName = name; ReturnType = returnType; DeclaringType = declaringType; DefaultBindingMode = mode; Validate = validate; Changed = changed;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal readonly ValidateValueDelegate Validate;
        internal readonly BindingPropertyChangedDelegate Changed;

        /// <summary>
        /// Unlike Xamarin.Forms, there are no coerceValue, propertyChanging or defaultValueCreator
        /// parameters and no read-only properties, so a value is stored exactly as converted and
        /// validated.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null) =>
            new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null) =>
            new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged);
    }

    enum ValueSource { Local, Style, Binding, Inherited }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), propertyChanged: (b, o, n) => b.ContextChanged());

        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly HashSet<BindableProperty> styled = new HashSet<BindableProperty>();
        readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        bool contextSet;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler BindingContextChanged;

        public object BindingContext { get => GetValue(BindingContextProperty); set => SetValue(BindingContextProperty, value); }

        public object GetValue(BindableProperty property) => values.TryGetValue(property, out var v) ? v : property.DefaultValue;
        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, ValueSource.Local);

        internal void SetValueCore(BindableProperty p, object value, ValueSource source)
        {
            if (source == ValueSource.Style && values.ContainsKey(p) && !styled.Contains(p)) return;
            if (source == ValueSource.Inherited && contextSet) return;
            if (source == ValueSource.Style) styled.Add(p); else styled.Remove(p);
            if (p == BindingContextProperty && source != ValueSource.Inherited) contextSet = true;
            value = Binding.ConvertTo(value, p.ReturnType);
            if (p.Validate != null && !p.Validate(this, value)) throw new ArgumentException($"Value is an invalid value for {p.PropertyName}", nameof(value));
            var old = GetValue(p);
            values[p] = value;
            if (Equals(old, value)) return;
            OnPropertyChanged(p.PropertyName);
            p.Changed?.Invoke(this, old, value);
            if (source == ValueSource.Local && bindings.TryGetValue(p, out var b)) b.WriteBack(value);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            // Casts to Binding, so any other BindingBase, such as a MultiBinding or
            // TemplateBinding, throws InvalidCastException here, while Xamarin.Forms accepts them.
            RemoveBinding(targetProperty);
            var e = bindings[targetProperty] = new BindingExpression(this, targetProperty, (Binding)binding);
            e.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (bindings.Remove(property, out var e)) e.Unwatch();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value) => bindable.SetValueCore(BindingContextProperty, value, ValueSource.Inherited);

        void ContextChanged()
        {
            foreach (var e in bindings.Values.ToList()) e.Apply();
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null) =>
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
    }

    public sealed class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        /// <summary>
        /// Xamarin.Forms' Binding also has a RelativeSource; here the source is only Source or the
        /// BindingContext.
        /// </summary>
        public object Source { get; set; }

        // As XAML and bindings convert: assignable as is, else an implicit operator of either type, else enum parse or Convert.ChangeType.
        internal static object ConvertTo(object value, Type type)
        {
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string)) return value.ToString();
            var op = value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && type.IsAssignableFrom(m.ReturnType) && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (op != null) return op.Invoke(null, new[] { value });
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, value);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    sealed class BindingExpression
    {
        readonly BindableObject target;
        readonly BindableProperty property;
        readonly Binding binding;
        readonly string[] parts;
        readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            this.target = target; this.property = property; this.binding = binding;
            parts = binding.Path is null or "" or "." ? new string[0] : binding.Path.Split('.');
        }

        BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;

        public void Apply()
        {
            Unwatch();
            if (Mode == BindingMode.OneWayToSource) { WriteBack(target.GetValue(property)); return; }
            object v = binding.Source ?? target.BindingContext;
            var found = v != null;
            foreach (var part in parts)
            {
                // Each path segment is looked up as a plain public property, so an indexer segment
                // such as Items[0] finds nothing and the target gets the property default;
                // Xamarin.Forms resolves indexers.
                var pi = v?.GetType().GetProperty(part);
                if (pi == null) { found = false; break; }
                if (v is INotifyPropertyChanged n) { n.PropertyChanged += SourceChanged; watched.Add(n); }
                v = pi.GetValue(v);
            }
            object value;
            try
            {
                if (!found) value = property.DefaultValue;
                else
                {
                    if (binding.Converter != null) v = binding.Converter.Convert(v, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
                    if (binding.StringFormat != null && (property.ReturnType == typeof(string) || property.ReturnType == typeof(object)))
                        v = string.Format(CultureInfo.CurrentCulture, binding.StringFormat, v);
                    value = Binding.ConvertTo(v, property.ReturnType);
                }
            }
            catch (Exception) { return; } // as in XF, a value that does not convert leaves the target as it is
            target.SetValueCore(property, value, ValueSource.Binding);
        }

        void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || parts.Contains(e.PropertyName)) Apply();
        }

        public void Unwatch()
        {
            foreach (var n in watched) n.PropertyChanged -= SourceChanged;
            watched.Clear();
        }

        public void WriteBack(object value)
        {
            if (Mode != BindingMode.TwoWay && Mode != BindingMode.OneWayToSource || parts.Length == 0) return;
            object src = binding.Source ?? target.BindingContext;
            for (int i = 0; i < parts.Length - 1 && src != null; i++) src = src.GetType().GetProperty(parts[i])?.GetValue(src);
            var pi = src?.GetType().GetProperty(parts[^1]);
            if (pi == null || !pi.CanWrite) return;
            if (binding.Converter != null) value = binding.Converter.ConvertBack(value, pi.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
            object converted;
            try { converted = Binding.ConvertTo(value, pi.PropertyType); } catch (Exception) { return; }
            pi.SetValue(src, converted);
        }
    }
}
