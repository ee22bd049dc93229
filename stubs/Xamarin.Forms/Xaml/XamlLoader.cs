// Stand-in for Xamarin.Forms (the package is not served here): the run-time XAML loader (LoadFromXaml) and the x:Name scopes (FindByName).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Xaml;

namespace Xamarin.Forms
{
    public static class NameScopeExtensions
    {
        internal static readonly ConditionalWeakTable<object, Dictionary<string, object>> Scopes = new();

        public static T FindByName<T>(this Element element, string name)
        {
            for (Element e = element; e != null; e = e.Parent)
                if (Scopes.TryGetValue(e, out var scope)) return scope.TryGetValue(name, out var found) ? (T)found : default;
            return default;
        }
    }
}

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        static readonly ConcurrentDictionary<Assembly, Dictionary<string, XElement>> Docs = new();

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var docs = Docs.GetOrAdd(callingType.Assembly, asm => asm.GetManifestResourceNames()
                .Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select(n => { using var s = asm.GetManifestResourceStream(n); return XDocument.Load(s, LoadOptions.SetLineInfo).Root; })
                .Where(r => r.Attribute(XamlLoader.X + "Class") != null)
                .ToDictionary(r => r.Attribute(XamlLoader.X + "Class").Value));
            if (!docs.TryGetValue(callingType.FullName, out var root))
                throw new XamlParseException($"No embedded XAML resource with x:Class=\"{callingType.FullName}\"");
            new XamlLoader(view, callingType.Assembly).Load(root, view);
            return view;
        }
    }

    class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        static readonly XNamespace XF = "http://xamarin.com/schemas/2014/forms";
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        const BindingFlags NoWrap = BindingFlags.DoNotWrapExceptions;

        readonly object root;
        readonly Assembly local;
        readonly List<object> stack = new();
        readonly Dictionary<string, object> scope = new();

        record Member(BindableProperty Bp, PropertyInfo Pi, Type Type);

        public XamlLoader(object root, Assembly local)
        {
            this.root = root;
            this.local = local;
            NameScopeExtensions.Scopes.AddOrUpdate(root, scope);
        }

        static XamlParseException Error(XObject at, string message) =>
            new(at is IXmlLineInfo li && li.HasLineInfo() ? $"Position {li.LineNumber}:{li.LinePosition}. {message}" : message);

        public void Load(XElement e, object o)
        {
            stack.Add(o);
            foreach (var a in e.Attributes().OrderBy(a => a.Name.LocalName == "Value")) Apply(o, a, e);
            // Text inside an element is never read, because Elements skips text nodes. An x:Double
            // resource holding 12 therefore loads as 0 here, a double made by Activator with
            // nothing set, whereas Xamarin.Forms parses the text.
            foreach (var c in e.Elements())
            {
                var n = c.Name.LocalName;
                if (n.Contains('.'))
                {
                    var m = Find(o.GetType(), n[(n.IndexOf('.') + 1)..]) ?? throw Error(c, $"No property {n} on {e.Name.LocalName}");
                    foreach (var cc in c.Elements()) AddOrSet(o, m, Create(cc), cc);
                }
                else if (o is ResourceDictionary rd) rd.Add((string)c.Attribute(X + "Key"), Create(c));
                else
                {
                    var cp = o.GetType().GetCustomAttribute<ContentPropertyAttribute>(true)?.Name ?? (o is Style ? "Setters" : null);
                    var m = (cp == null ? null : Find(o.GetType(), cp)) ?? throw Error(c, $"{e.Name.LocalName} has no content property for {n}");
                    AddOrSet(o, m, Create(c), c);
                }
            }
            stack.RemoveAt(stack.Count - 1);
        }

        object Create(XElement e)
        {
            var ta = (string)e.Attribute(X + "TypeArguments");
            var type = TypeOf(e.Name.Namespace, e.Name.LocalName, e, ta?.Split(',').Select(s => TypeOf(s.Trim(), e)).ToArray());
            var o = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance | NoWrap, null, null, null);
            Load(e, o);
            return o;
        }

        void Apply(object o, XAttribute a, XElement e)
        {
            string n = a.Name.LocalName, v = a.Value;
            if (a.IsNamespaceDeclaration) return;
            if (a.Name.Namespace == X)
            {
                if (n == "Name") { scope[v] = o; if (o is Element el) el.StyleId = v; }
                return;
            }
            if (o is Setter setter && n is "Property" or "Value")
            {
                var target = stack.OfType<Style>().Last().TargetType;
                if (n == "Property") setter.Property = Bindable(target, v) ?? throw Error(a, $"No property {v} on {target.Name}");
                else setter.Value = Convert(Value(v, e, a), setter.Property.ReturnType, e);
                return;
            }
            var dot = n.IndexOf('.');
            if (dot > 0)
            {
                var owner = TypeOf(a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace, n[..dot], a);
                var bp = Bindable(owner, n[(dot + 1)..]) ?? throw Error(a, $"No attached property {n} on {e.Name.LocalName}");
                Set(o, new Member(bp, null, bp.ReturnType), Value(v, e, a), e);
                return;
            }
            var m = Find(o.GetType(), n);
            if (m != null) { Set(o, m, Value(v, e, a), e); return; }
            var ev = Chain(o.GetType()).Select(t => t.GetEvent(n, Any)).FirstOrDefault(x => x != null)
                ?? throw Error(a, $"No property, bindable property or event named {n} on {e.Name.LocalName}");
            var handler = Chain(root.GetType()).Select(t => t.GetMethod(v, Any)).FirstOrDefault(x => x != null)
                ?? throw Error(a, $"No method {v} on {root.GetType().Name} for event {n} of {e.Name.LocalName}");
            ev.GetAddMethod(true).Invoke(o, NoWrap, null, new object[] { Delegate.CreateDelegate(ev.EventHandlerType, root, handler) }, null);
        }

        static IEnumerable<Type> Chain(Type t) { for (; t != null; t = t.BaseType) yield return t; }

        static BindableProperty Bindable(Type t, string name) =>
            t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;

        static Member Find(Type t, string name)
        {
            var bp = typeof(BindableObject).IsAssignableFrom(t) ? Bindable(t, name) : null;
            var pi = Chain(t).Select(c => c.GetProperty(name, Any)).FirstOrDefault(p => p != null);
            return bp != null ? new Member(bp, pi, bp.ReturnType) : pi != null ? new Member(null, pi, pi.PropertyType) : null;
        }

        void Set(object o, Member m, object v, XElement ctx)
        {
            if (m.Bp != null && v is BindingBase b) ((BindableObject)o).SetBinding(m.Bp, b);
            else if (m.Bp != null) ((BindableObject)o).SetValue(m.Bp, Convert(v, m.Type, ctx));
            else m.Pi.SetValue(o, Convert(v, m.Type, ctx), NoWrap, null, null, null);
        }

        void AddOrSet(object o, Member m, object v, XElement at)
        {
            if (m.Type.IsInstanceOfType(v) || !typeof(IEnumerable).IsAssignableFrom(m.Type) && m.Type != typeof(ResourceDictionary)) { Set(o, m, v, at); return; }
            var coll = m.Pi != null ? m.Pi.GetValue(o) : ((BindableObject)o).GetValue(m.Bp);
            if (coll == null && m.Type == typeof(ResourceDictionary)) Set(o, m, coll = new ResourceDictionary(), at);
            if (coll is ResourceDictionary rd) rd.Add((string)at.Attribute(X + "Key"), v);
            else if (coll is IList list) list.Add(v);
            else coll.GetType().GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>))
                .GetMethod("Add").Invoke(coll, NoWrap, null, new[] { v }, null);
        }

        Type TypeOf(string qualified, XElement ctx)
        {
            var colon = qualified.IndexOf(':');
            return colon < 0 ? TypeOf(ctx.GetDefaultNamespace(), qualified, ctx)
                : TypeOf(ctx.GetNamespaceOfPrefix(qualified[..colon]), qualified[(colon + 1)..], ctx);
        }

        Type TypeOf(XNamespace ns, string name, XObject at, Type[] args = null) =>
            TryType(ns, name, args) ?? throw Error(at, $"Type {name} not found in xmlns {ns.NamespaceName}");

        Type TryType(XNamespace ns, string name, Type[] args = null)
        {
            if (args != null) return TryType(ns, name + "`" + args.Length)?.MakeGenericType(args);
            if (ns == X) return Type.GetType("System." + name);
            if (ns == XF) return typeof(Element).Assembly.GetType("Xamarin.Forms." + name) ?? typeof(Element).Assembly.GetType("Xamarin.Forms.Xaml." + name);
            var s = ns.NamespaceName;
            if (!s.StartsWith("clr-namespace:")) return null;
            var parts = s[14..].Split(';');
            var asmName = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?[9..];
            var asm = asmName == null ? local : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetName().Name == asmName)
                ?? Assembly.Load(new AssemblyName(asmName));
            return asm.GetType(parts[0] + "." + name);
        }

        object Value(string v, XElement ctx, XObject at) => v.StartsWith("{") && !v.StartsWith("{}") ? Markup(v, ctx, at) : v;

        object Markup(string text, XElement ctx, XObject at)
        {
            var s = text.Trim()[1..^1].Trim();
            var i = 0;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != ',') i++;
            var name = s[..i];
            var args = Split(s[i..]);
            var colon = name.IndexOf(':');
            var ns = colon < 0 ? ctx.GetDefaultNamespace() : ctx.GetNamespaceOfPrefix(name[..colon]);
            name = name[(colon + 1)..];
            object Arg(string key) => args.FirstOrDefault(x => x.Key == key).Value;
            // Of the x: markup extensions only x:Null is handled. x:Static, x:Type and
            // x:Reference, which Xamarin.Forms supports, fail below because their names are looked
            // up as System types.
            if (ns == X && name == "Null") return null;
            if (ns == XF && name == "StaticResource") return Resource((string)(Arg("Key") ?? Arg(null)), at);
            if (ns == XF && name == "Binding")
                return new Binding((string)(Arg("Path") ?? Arg(null) ?? "."),
                    Arg("Mode") is string mode ? Enum.Parse<BindingMode>(mode) : BindingMode.Default,
                    Arg("Converter") as IValueConverter, Arg("ConverterParameter"), (string)Arg("StringFormat"), Arg("Source"));
            var type = TryType(ns, name + "Extension") ?? TypeOf(ns, name, at);
            var ext = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance | NoWrap, null, null, null);
            foreach (var (key, value) in args)
            {
                var prop = key ?? type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name ?? throw Error(at, $"{name} takes no positional argument");
                Set(ext, Find(type, prop) ?? throw Error(at, $"No property {prop} on {type.Name}"), value, ctx);
            }
            // Every extension gets a null service provider here, while Xamarin.Forms passes one
            // that exposes the target object, the target property and the name scope.
            return ext is IMarkupExtension me ? me.ProvideValue(null) : ext;

            List<KeyValuePair<string, object>> Split(string rest)
            {
                var list = new List<KeyValuePair<string, object>>();
                int depth = 0, start = 0;
                bool quoted = false;
                for (int j = 0; j <= rest.Length; j++)
                {
                    var ch = j < rest.Length ? rest[j] : ',';
                    if (ch == '\'') quoted = !quoted;
                    else if (!quoted && ch == '{') depth++;
                    else if (!quoted && ch == '}') depth--;
                    else if (!quoted && depth == 0 && ch == ',')
                    {
                        var part = rest[start..j].Trim();
                        start = j + 1;
                        if (part.Length == 0) continue;
                        var eq = part.IndexOf('=');
                        if (eq > 0 && (part.IndexOf('{') < 0 || eq < part.IndexOf('{')) && (part.IndexOf('\'') < 0 || eq < part.IndexOf('\'')))
                            list.Add(new(part[..eq].Trim(), ArgValue(part[(eq + 1)..].Trim())));
                        else list.Add(new(null, ArgValue(part)));
                    }
                }
                return list;
            }
            object ArgValue(string v) => v.Length > 1 && v[0] == '\'' && v[^1] == '\'' ? v[1..^1] : Value(v, ctx, at);
        }

        object Resource(string key, XObject at)
        {
            for (int i = stack.Count - 1; i >= 0; i--)
                if ((stack[i] as ResourceDictionary ?? Resources(stack[i])) is { } rd && rd.TryGetValue(key, out var v)) return v;
            if (Application.Current?.Resources is { } app && app.TryGetValue(key, out var found)) return found;
            throw Error(at, $"StaticResource not found for key {key}");
        }

        static ResourceDictionary Resources(object o) => o switch { VisualElement ve => ve.Resources, Application a => a.Resources, _ => null };

        /// <summary>
        /// Unlike Xamarin.Forms, no TypeConverter attribute on the type or property is consulted
        /// here. Strings become values only through the cases below and Binding.ConvertTo.
        /// </summary>
        object Convert(object v, Type t, XElement ctx)
        {
            if (v == null || t.IsInstanceOfType(v)) return v;
            t = Nullable.GetUnderlyingType(t) ?? t;
            if (v is string s)
            {
                if (t.IsEnum) return Enum.Parse(t, s, true);
                if (t == typeof(Type)) return TypeOf(s, ctx);
                if (t == typeof(Color) && s.StartsWith("#")) return Color.FromHex(s);
                var f = t.GetField(s, BindingFlags.Public | BindingFlags.Static);
                if (f != null && f.FieldType == t) return f.GetValue(null);
                var p = t.GetProperty(s, BindingFlags.Public | BindingFlags.Static);
                if (p != null && p.PropertyType == t) return p.GetValue(null);
                if (t == typeof(Thickness) || t == typeof(Rectangle))
                {
                    var d = s.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    return t == typeof(Rectangle) ? new Rectangle(d[0], d[1], d[2], d[3])
                        : d.Length == 1 ? new Thickness(d[0]) : d.Length == 2 ? new Thickness(d[0], d[1]) : new Thickness(d[0], d[1], d[2], d[3]);
                }
            }
            return Binding.ConvertTo(v, t);
        }
    }
}
