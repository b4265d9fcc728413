// Stand-in for the Silverlight runtime's core types (System.Windows): elements with names, data
// context, bindings and input events, the application object with the phone theme, and message
// boxes. It draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Stubs;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public enum FlowDirection { LeftToRight, RightToLeft }

    public struct Size
    {
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }

        public static bool operator ==(Size a, Size b) { return a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Size a, Size b) { return !(a == b); }
        public override bool Equals(object o) { return o is Size && (Size)o == this; }
        public override int GetHashCode() { return Width.GetHashCode() ^ Height.GetHashCode(); }
    }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
    }

    public class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public class DependencyObject
    {
    }

    /// <summary>Names the CLR property of an element that a binding sets.</summary>
    public class DependencyProperty
    {
        internal DependencyProperty(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<MouseEventArgs> MouseEnter;
        public event EventHandler<MouseEventArgs> MouseLeave;

        /// <summary>The phone's input: a touch raises Tap on the element and each ancestor.</summary>
        public virtual void Touch()
        {
            // The handler of every ancestor runs. There is no Handled flag to stop the bubbling,
            // unlike the phone's GestureEventArgs.
            for (var e = this as FrameworkElement; e != null; e = e.Parent)
            {
                if (((UIElement)e).Tap != null)
                    ((UIElement)e).Tap(e, new GestureEventArgs());
            }
        }

        public void PointerEnter()
        {
            if (MouseEnter != null)
                MouseEnter(this, new MouseEventArgs());
        }

        public void PointerLeave()
        {
            if (MouseLeave != null)
                MouseLeave(this, new MouseEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        bool hasDataContext;
        FrameworkElement parent;
        readonly List<BindingExpression> bindings = new List<BindingExpression>();

        public FrameworkElement()
        {
            FontSize = 20;
        }

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double ActualWidth { get; internal set; }
        public double ActualHeight { get; internal set; }
        public Thickness Margin { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public double FontSize { get; set; }
        public Brush Foreground { get; set; }

        public event EventHandler<RoutedEventArgs> Loaded;
        public event EventHandler<SizeChangedEventArgs> SizeChanged;

        public FrameworkElement Parent
        {
            get { return parent; }
            internal set { parent = value; RefreshBindings(); }
        }

        /// <summary>Set here, or inherited from the parent.</summary>
        public object DataContext
        {
            get { return hasDataContext ? dataContext : (parent == null ? null : parent.DataContext); }
            set { dataContext = value; hasDataContext = true; RefreshBindings(); }
        }

        /// <summary>The elements below this one, in tree order.</summary>
        public virtual IEnumerable<FrameworkElement> LogicalChildren()
        {
            return Enumerable.Empty<FrameworkElement>();
        }

        public IEnumerable<FrameworkElement> Descendants()
        {
            return LogicalChildren().SelectMany(c => new[] { c }.Concat(c.Descendants()));
        }

        public object FindName(string name)
        {
            return Descendants().FirstOrDefault(e => e.Name == name);
        }

        public void SetBinding(DependencyProperty property, Binding binding)
        {
            SetBinding(property.Name, binding);
        }

        internal void SetBinding(string property, Binding binding)
        {
            var expression = new BindingExpression(this, GetType().GetProperty(property), binding);
            bindings.Add(expression);
            expression.Update();
        }

        /// <summary>Tells two-way bindings that the user changed a property.</summary>
        internal void Changed(string property)
        {
            foreach (var binding in bindings.Where(b => b.Property.Name == property))
                binding.WriteBack();
        }

        internal void RefreshBindings()
        {
            foreach (var e in new[] { this }.Concat(Descendants()))
                e.bindings.ForEach(b => b.Update());
        }

        /// <summary>The phone shows the element: Loaded for each element, then the size.</summary>
        internal void Show(double width, double height)
        {
            foreach (var e in new[] { this }.Concat(Descendants()).ToList())
            {
                if (e.Loaded != null)
                    e.Loaded(e, new RoutedEventArgs());
            }
            // Only the shown root gets an actual size and descendants keep 0, whereas the phone
            // lays out each element.
            ActualWidth = width;
            ActualHeight = height;
            if (SizeChanged != null)
                SizeChanged(this, new SizeChangedEventArgs());
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            bool light = Device.Setting("Theme") == "Light";
            // The accent is fixed here, whereas the phone takes it from the user's chosen accent
            // colour. The dictionary holds only these seven keys, far fewer than the phone's theme
            // resources.
            var accent = Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2);
            var foreground = light ? Color.FromArgb(0xDE, 0, 0, 0) : Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);
            Resources = new ResourceDictionary
            {
                { "PhoneAccentColor", accent },
                { "PhoneAccentBrush", new SolidColorBrush(accent) },
                { "PhoneForegroundColor", foreground },
                { "PhoneForegroundBrush", new SolidColorBrush(foreground) },
                { "PhoneLightThemeVisibility", light ? Visibility.Visible : Visibility.Collapsed },
                { "PhoneDarkThemeVisibility", light ? Visibility.Collapsed : Visibility.Visible },
                { "PhoneFontSizeNormal", 20.0 },
            };
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; private set; }
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; private set; }

        /// <summary>
        /// Never raised in this stub; Silverlight raises it for an exception the app does not
        /// catch.
        /// </summary>
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Ends the app at once; no Closing is raised.</summary>
        public void Terminate()
        {
            Device.End("terminated");
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Stubs.XamlLoader.Load(component, resourceLocator);
        }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Only records the text: no dialog is shown and nothing is returned, whereas Silverlight's
        /// MessageBox.Show blocks and returns a MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText)
        {
            Device.Record("message: " + messageBoxText);
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }

    public class MouseEventArgs : RoutedEventArgs
    {
    }
}

// Namespaces that the program names in using directives but takes nothing from.
namespace System.Windows.Ink { internal class Namespace { } }
namespace System.Windows.Media.Animation { internal class Namespace { } }
namespace System.Windows.Resources { internal class Namespace { } }
