// Stand-in for Silverlight's XAML loader (Application.LoadComponent): builds the element tree of
// a component's embedded XAML, sets the properties the stand-in has, wires events to the
// component's handlers, resolves static resources and bindings, and passes over the rest.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Linq;

namespace Stubs
{
    public static class XamlLoader
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        public static void Load(object component, Uri resourceLocator)
        {
            var xaml = component.GetType().Assembly.GetManifestResourceStream(resourceLocator.OriginalString);
            Fill(component, XDocument.Load(xaml).Root, component);
        }

        static object Build(XElement element, object component)
        {
            if (element.Name.LocalName == "DataTemplate")
            {
                var content = element.Elements().First();
                return new DataTemplate { Load = () => (FrameworkElement)Build(content, component) };
            }
            var instance = Activator.CreateInstance(TypeOf(element.Name));
            Fill(instance, element, component);
            return instance;
        }

        /// <summary>Default elements come from the stand-in's System.Windows namespaces.</summary>
        static Type TypeOf(XName name)
        {
            if (name.NamespaceName == Presentation)
                return typeof(Application).Assembly.GetTypes().First(t => t.Name == name.LocalName && t.Namespace.StartsWith("System.Windows"));
            var fullName = name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName;
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).First(t => t != null);
        }

        static void Fill(object target, XElement element, object component)
        {
            var type = target.GetType();
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var name = attribute.Name.LocalName;
                if (attribute.Name == X + "Name")
                    ((FrameworkElement)target).Name = attribute.Value;
                // Attached properties such as Grid.Row are passed over here, though XAML would set
                // them.
                if (attribute.Name.Namespace != XNamespace.None || name.Contains('.'))
                    continue;
                var handled = type.GetEvent(name);
                if (handled != null)
                    handled.AddEventHandler(target, Delegate.CreateDelegate(handled.EventHandlerType, component, attribute.Value));
                else if (type.GetProperty(name) != null)
                    Set(target, type.GetProperty(name), attribute.Value);
            }
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    var property = type.GetProperty(name.Substring(name.IndexOf('.') + 1));
                    foreach (var item in property == null ? Enumerable.Empty<XElement>() : child.Elements())
                    {
                        if (property.GetValue(target) is IList)
                            ((IList)property.GetValue(target)).Add(Build(item, component));
                        else
                            property.SetValue(target, Build(item, component));
                    }
                }
                else if (target is Panel)
                {
                    ((Panel)target).Children.Add((FrameworkElement)Build(child, component));
                }
                else
                {
                    ((ContentControl)target).Content = Build(child, component);
                }
            }
        }

        static void Set(object target, PropertyInfo property, string text)
        {
            var type = property.PropertyType;
            if (text.StartsWith("{StaticResource "))
            {
                // Looks only in the application's resources, not in those of the page or an
                // element, so a missing key throws KeyNotFoundException.
                property.SetValue(target, Application.Current.Resources[text.Substring(16).TrimEnd('}').Trim()]);
            }
            else if (text.StartsWith("{Binding"))
            {
                var binding = new Binding();
                // Only Mode and a path are read from the markup extension; Silverlight also reads
                // keys such as Converter and ElementName.
                foreach (var part in text.Substring(8).TrimEnd('}').Split(',').Select(p => p.Split('=').Select(s => s.Trim()).ToArray()))
                {
                    if (part[0] == "Mode")
                        binding.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), part[1]);
                    else if (part[0] != "")
                        binding.Path = new PropertyPath(part.Last());
                }
                ((FrameworkElement)target).SetBinding(property.Name, binding);
            }
            else if (type == typeof(Thickness))
            {
                // Only the one-number and four-number forms are read; XAML also accepts two
                // numbers, for left-right and top-bottom.
                var n = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                property.SetValue(target, n.Length == 1 ? new Thickness { Left = n[0], Top = n[0], Right = n[0], Bottom = n[0] } : new Thickness { Left = n[0], Top = n[1], Right = n[2], Bottom = n[3] });
            }
            else
            {
                property.SetValue(target, type.IsEnum ? Enum.Parse(type, text) : type == typeof(object) ? text : Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
            }
        }
    }
}
