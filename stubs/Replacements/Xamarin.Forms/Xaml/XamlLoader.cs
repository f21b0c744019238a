// Replacement for Xamarin.Forms (not served here): the runtime XAML loader behind InitializeComponent. It supports
// only what the project's XAML files use: elements, x:Name, x:Key, properties and attached properties as text,
// events, content children, property elements, styles with StaticResource, OnPlatform, and Binding to x:Reference.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Skip = 1,
        Compile = 2
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module, AllowMultiple = true)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "")
        {
            FilePath = filePath;
        }

        public string FilePath { get; }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            new XamlLoader(view, callingType).Load();
            return view;
        }
    }

    sealed class XamlLoader
    {
        const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
        const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";

        readonly object root;
        readonly Type callingType;
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        readonly List<Action> bindings = new List<Action>();

        public XamlLoader(object root, Type callingType)
        {
            this.root = root;
            this.callingType = callingType;
        }

        public void Load()
        {
            var document = FindXaml();
            if (root is Element element)
                element.NameScope = names;
            Fill(root, document.Root);
            foreach (var bind in bindings)
                bind();
        }

        XDocument FindXaml()
        {
            var assembly = callingType.Assembly;
            foreach (var resource in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
            {
                using (var stream = assembly.GetManifestResourceStream(resource))
                {
                    var document = XDocument.Load(stream);
                    if ((string)document.Root.Attribute(XName.Get("Class", XamlNamespace)) == callingType.FullName)
                        return document;
                }
            }
            throw new FileNotFoundException("No XAML resource for " + callingType.FullName);
        }

        static Type ResolveType(XNamespace ns, string name)
        {
            var uri = ns.NamespaceName;
            string clrNamespace = uri == FormsNamespace || uri == "" ? "Xamarin.Forms" : uri.Split(';')[0].Replace("clr-namespace:", "");
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(clrNamespace + "." + name)).FirstOrDefault(t => t != null)
                ?? throw new TypeLoadException("XAML type not found: " + clrNamespace + "." + name);
        }

        object Create(XElement node)
        {
            var type = ResolveType(node.Name.Namespace, node.Name.LocalName);
            if (type == typeof(Style))
            {
                var style = new Style { TargetType = ResolveType(node.GetDefaultNamespace(), (string)node.Attribute("TargetType")), BaseResourceKey = (string)node.Attribute("BaseResourceKey") };
                foreach (var setter in node.Elements())
                    style.Setters.Add(new Setter { Property = (string)setter.Attribute("Property"), Value = (string)setter.Attribute("Value") });
                return style;
            }
            var instance = Activator.CreateInstance(type);
            Fill(instance, node);
            return instance;
        }

        void Fill(object target, XElement node)
        {
            var style = node.Attribute("Style");
            if (style != null)
                ApplyStyle(target, (Style)Evaluate(style.Value));
            foreach (var attribute in node.Attributes().Where(a => !a.IsNamespaceDeclaration && a != style))
                SetAttribute(target, attribute);
            foreach (var child in node.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                    SetPropertyElement(target, child);
                else
                    AddContent(target, child);
            }
        }

        void SetAttribute(object target, XAttribute attribute)
        {
            var name = attribute.Name.LocalName;
            if (attribute.Name.Namespace == XamlNamespace)
            {
                if (name == "Name")
                    names[attribute.Value] = target;
                return;
            }
            if (name.Contains('.'))
            {
                var parts = name.Split('.');
                var setter = ResolveType(FormsNamespace, parts[0]).GetMethod("Set" + parts[1], BindingFlags.Public | BindingFlags.Static);
                setter.Invoke(null, new[] { target, Convert(Evaluate(attribute.Value), setter.GetParameters()[1].ParameterType) });
                return;
            }
            var type = target.GetType();
            var eventInfo = type.GetEvent(name);
            if (eventInfo != null)
            {
                var parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters();
                var handler = callingType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .First(m => m.Name == attribute.Value && m.GetParameters().Length == parameters.Length
                        && m.GetParameters().Zip(parameters, (a, b) => a.ParameterType.IsAssignableFrom(b.ParameterType)).All(ok => ok));
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, root, handler));
                return;
            }
            var property = type.GetProperty(name) ?? throw new MissingMemberException(type.Name, name);
            if (attribute.Value.StartsWith("{Binding"))
                Bind(target, property, attribute.Value);
            else
                property.SetValue(target, Convert(Evaluate(attribute.Value), property.PropertyType));
        }

        void SetPropertyElement(object target, XElement node)
        {
            var property = target.GetType().GetProperty(node.Name.LocalName.Split('.')[1]);
            var values = node.Elements().Select(Create).ToList();
            if (property.GetValue(target) is IList list && !(property.GetValue(target) is ResourceDictionary))
            {
                foreach (var value in values)
                    list.Add(value);
            }
            else
                property.SetValue(target, values.Single());
        }

        void AddContent(object target, XElement node)
        {
            var child = Create(node);
            switch (target)
            {
                case ResourceDictionary dictionary:
                    dictionary[(string)node.Attribute(XName.Get("Key", XamlNamespace))] = child;
                    break;
                case Layout<View> layout:
                    layout.Children.Add((View)child);
                    break;
                case ContentPage page:
                    page.Content = (View)child;
                    break;
                case ContentView contentView:
                    contentView.Content = (View)child;
                    break;
                case Application application:
                    application.Resources = (ResourceDictionary)child;
                    break;
                // Content children go only to these container types. Xamarin.Forms finds the
                // target property through the type's ContentProperty attribute, so other
                // containers that work there throw here.
                default:
                    throw new NotSupportedException("XAML content of " + target.GetType().Name);
            }
        }

        void ApplyStyle(object target, Style style)
        {
            foreach (var setter in style.Setters)
            {
                var property = target.GetType().GetProperty(setter.Property);
                property.SetValue(target, setter.Value is string text ? Convert(Evaluate(text), property.PropertyType) : setter.Value);
            }
        }

        // {Binding Source={x:Reference Name}, Path=Property}: one way, from the named element to the target property.
        void Bind(object target, PropertyInfo property, string markup)
        {
            // Only a binding whose Source is an x:Reference is understood, and it always runs one
            // way with no converter, mode or string format. Xamarin.Forms bindings default to the
            // BindingContext and honor Mode, Converter and StringFormat.
            var body = markup.Substring("{Binding".Length).TrimEnd('}').Trim();
            var sourceName = body.Substring(body.IndexOf("x:Reference", StringComparison.Ordinal) + "x:Reference".Length).Trim().Split('}', ',')[0].Trim();
            var path = body.Split(',').Select(p => p.Trim()).Select(p => p.StartsWith("Path=") ? p.Substring(5) : p).First(p => !p.Contains("Source") && !p.Contains('}') && p.Length > 0);
            bindings.Add(() =>
            {
                var source = names[sourceName];
                var sourceProperty = source.GetType().GetProperty(path);
                void Apply() => property.SetValue(target, Convert(System.Convert.ToString(sourceProperty.GetValue(source), CultureInfo.InvariantCulture), property.PropertyType));
                ((INotifyPropertyChanged)source).PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == path)
                        Apply();
                };
                Apply();
            });
        }

        // Markup extensions used by the project: {StaticResource Key} and {OnPlatform Android=.., iOS=..}.
        object Evaluate(string text)
        {
            if (!text.StartsWith("{"))
                return text;
            var body = text.Trim('{', '}').Trim();
            var space = body.IndexOf(' ');
            var name = space < 0 ? body : body.Substring(0, space);
            var arguments = space < 0 ? "" : body.Substring(space + 1);
            switch (name)
            {
                // StaticResource looks only in Application.Current.Resources here. Xamarin.Forms
                // first searches the element's own resource dictionaries and those of its
                // ancestors, then the application's.
                case "StaticResource":
                    return Application.Current.Resources[arguments.Trim()];
                case "OnPlatform":
                    var values = arguments.Split(',').Select(a => a.Split('=')).ToDictionary(a => a[0].Trim(), a => a[1].Trim());
                    return values.TryGetValue(Device.RuntimePlatform ?? "", out var value) ? value : values.TryGetValue("Default", out value) ? value : null;
                // Any other markup extension, such as x:Static or DynamicResource, throws in this
                // stub, though Xamarin.Forms supports them.
                default:
                    throw new NotSupportedException("XAML markup extension " + name);
            }
        }

        static object Convert(object value, Type type)
        {
            if (!(value is string text) || type == typeof(string) || type == typeof(object))
                return value;
            if (type == typeof(double))
                return double.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(float))
                return float.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(int))
                return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(bool))
                return bool.Parse(text);
            if (type.IsEnum)
                return Enum.Parse(type, text.Replace('|', ','), true);
            if (type == typeof(Color))
                return text.StartsWith("#") ? Color.FromHex(text) : (Color)typeof(Color).GetProperty(text).GetValue(null);
            if (type == typeof(Thickness))
                return Thickness.Parse(text);
            if (type == typeof(Rectangle))
                return Rectangle.Parse(text.Replace("AutoSize", "-1"));
            if (type == typeof(ImageSource))
                return ImageSource.FromFile(text);
            // Only the types listed above convert from text. Xamarin.Forms converts other types
            // through their TypeConverter attributes, so a value such as LayoutOptions or Font
            // throws here.
            throw new NotSupportedException("XAML value of type " + type.Name);
        }
    }
}
