// Stand-in for Xamarin.Forms (the package is not served here): markup extensions, XamlCompilation, XamlParseException.
using System;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension { object ProvideValue(IServiceProvider serviceProvider); }
    public interface IMarkupExtension<out T> : IMarkupExtension { new T ProvideValue(IServiceProvider serviceProvider); }

    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    [ContentProperty("Key")]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }
        /// <summary>
        /// The service provider is ignored and only Application.Current.Resources is searched here,
        /// whereas Xamarin.Forms also searches the resources of the enclosing elements.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) =>
            Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(Key, out var value) ? value
            : throw new XamlParseException($"StaticResource not found for key {Key}");
    }

    public enum ConstraintType { RelativeToParent, RelativeToView, Constant }

    public class ConstraintExpression : IMarkupExtension<Constraint>
    {
        public ConstraintType Type { get; set; }
        public string Property { get; set; }
        public double Factor { get; set; }
        public double Constant { get; set; }
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
        public Constraint ProvideValue(IServiceProvider serviceProvider)
        {
            if (Type == ConstraintType.Constant) return Constraint.Constant(Constant);
            // RelativeToView is treated as RelativeToParent here.
            var property = typeof(RelativeLayout).GetProperty(Property, BindingFlags.Public | BindingFlags.Instance);
            return Constraint.RelativeToParent(parent => (double)property.GetValue(parent) * Factor + Constant);
        }
    }
}
