// Stand-in for Xamarin.Forms (the package is not served here): Element, VisualElement, View, resources, styles, gestures and image sources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) => Name = name;
        public string Name { get; }
    }

    public abstract class Element : BindableObject
    {
        Element parent;
        Dictionary<BindableProperty, string> dynamicResources;

        public string StyleId { get; set; }

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value) return;
                parent = value;
                if (value != null) SetInheritedBindingContext(this, value.BindingContext);
                ResolveDynamicResources();
                OnParentSet();
                OnPropertyChanged();
            }
        }

        public virtual IReadOnlyList<Element> LogicalChildren => Array.Empty<Element>();

        protected virtual void OnParentSet() { }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in LogicalChildren) SetInheritedBindingContext(child, BindingContext);
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            (dynamicResources ??= new Dictionary<BindableProperty, string>())[property] = key;
            ResolveDynamicResource(property, key);
        }

        internal void ResolveDynamicResources()
        {
            if (dynamicResources != null) foreach (var r in dynamicResources.ToList()) ResolveDynamicResource(r.Key, r.Value);
            foreach (var child in LogicalChildren) child.ResolveDynamicResources();
        }

        void ResolveDynamicResource(BindableProperty property, string key)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (((e as VisualElement)?.resources ?? (e as Application)?.resources) is { } rd && rd.TryGetValue(key, out var value)) { SetValue(property, value); return; }
            if (Application.Current?.Resources.TryGetValue(key, out var found) == true) SetValue(property, found);
        }

        internal void Reparent(Element old, Element now)
        {
            if (old != null) old.Parent = null;
            if (now != null) now.Parent = this;
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        /// <summary>
        /// Xamarin.Forms clamps Opacity to the range 0 to 1; here any double is stored, so 1.5
        /// reads back as 1.5.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        /// <summary>
        /// The setters are applied when a style is set, but those of a previous style are never
        /// taken back, TargetType is not checked, and there is no BasedOn or Triggers;
        /// Xamarin.Forms has all of these.
        /// </summary>
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement),
            propertyChanged: (b, o, n) => { foreach (var s in ((Style)n)?.Setters ?? Enumerable.Empty<Setter>()) b.SetValueCore(s.Property, s.Value, ValueSource.Style); });

        internal ResourceDictionary resources;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public ResourceDictionary Resources { get => resources ??= new ResourceDictionary(); set { resources = value; ResolveDynamicResources(); } }
        // No layout pass here: the size is what was requested.
        public double X => 0;
        public double Y => 0;
        public double Width => WidthRequest;
        public double Height => HeightRequest;
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    // Children of layouts and multi-pages: adding sets Parent, removing clears it.
    class ElementCollection<T> : Collection<T> where T : Element
    {
        internal Element Owner;
        internal Action<T, bool> Changed;

        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); item.Parent = Owner; Changed?.Invoke(item, true); }
        protected override void SetItem(int index, T item) { RemoveItem(index); InsertItem(index, item); }
        protected override void RemoveItem(int index) { var old = this[index]; base.RemoveItem(index); old.Parent = null; Changed?.Invoke(old, false); }
        protected override void ClearItems() { while (Count > 0) RemoveItem(Count - 1); }
    }

    /// <summary>
    /// Xamarin.Forms' ResourceDictionary also has MergedDictionaries and implicit styles added by
    /// type; this one is a plain string map.
    /// </summary>
    public class ResourceDictionary : IEnumerable<KeyValuePair<string, object>>
    {
        readonly Dictionary<string, object> items = new Dictionary<string, object>();
        public void Add(string key, object value) => items.Add(key, value);
        public object this[string index] { get => items[index]; set => items[index] = value; }
        public bool ContainsKey(string key) => items.ContainsKey(key);
        public bool TryGetValue(string key, out object value) => items.TryGetValue(key, out value);
        public int Count => items.Count;
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style() { } // for the XAML loader, which sets TargetType as an attribute
        public Style(Type targetType) => TargetType = targetType;
        public Type TargetType { get; private set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public interface IGestureRecognizer : INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    /// <summary>
    /// Xamarin.Forms' TapGestureRecognizer also has Command, CommandParameter and
    /// NumberOfTapsRequired; here a tap only raises Tapped, and only through SendTapped.
    /// </summary>
    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public event EventHandler Tapped;
        public void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static ImageSource FromResource(string resource, Type resolvingType) => FromResource(resource, resolvingType.Assembly);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ImageSource FromResource(string resource, Assembly sourceAssembly = null)
        {
            sourceAssembly ??= Assembly.GetCallingAssembly();
            return new StreamImageSource { ResourceName = resource, Stream = _ => Task.FromResult(sourceAssembly.GetManifestResourceStream(resource)) };
        }

        public static implicit operator ImageSource(string source) =>
            source == null ? null : Uri.TryCreate(source, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https") ? FromUri(uri) : FromFile(source);
        public static implicit operator ImageSource(Uri uri) => uri == null ? null : FromUri(uri);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public static implicit operator FileImageSource(string file) => file == null ? null : (FileImageSource)FromFile(file);
    }

    public sealed class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }
    }

    public class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }
        public string ResourceName { get; set; } // the embedded resource it reads, for the platform to show
    }
}
