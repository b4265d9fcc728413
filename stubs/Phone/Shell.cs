// Stand-in for the phone shell: page navigation (System.Windows.Navigation,
// Microsoft.Phone.Controls), the application lifecycle (Microsoft.Phone.Shell), device properties,
// the browser task, the thread pool, URL decoding and the package resolver. The phone's part calls
// the members marked as the phone's input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Stubs;

namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back }

    public class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(Uri uri, NavigationMode mode)
        {
            Uri = uri;
            NavigationMode = mode;
        }

        public Uri Uri { get; private set; }
        public NavigationMode NavigationMode { get; private set; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public class JournalEntry
    {
        internal PhoneApplicationPage Page;

        public Uri Source { get; internal set; }
    }

    public class NavigationContext
    {
        internal NavigationContext(Uri uri)
        {
            QueryString = new Dictionary<string, string>();
            var query = uri.OriginalString.Split(new[] { '?' }, 2);
            foreach (var pair in query.Length > 1 ? query[1].Split('&') : new string[0])
            {
                var parts = pair.Split(new[] { '=' }, 2);
                QueryString[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            }
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    /// <summary>
    /// The frame's journal. A navigation asked for while another runs is queued after it, as the
    /// dispatcher does.
    /// </summary>
    public class NavigationService
    {
        readonly PhoneApplicationFrame frame;
        readonly List<JournalEntry> back = new List<JournalEntry>();
        readonly Queue<Action> queued = new Queue<Action>();
        bool navigating;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        internal Uri Source { get; private set; }

        public bool CanGoBack
        {
            get { return back.Count > 0; }
        }

        /// <summary>Most recent entry first.</summary>
        public IEnumerable<JournalEntry> BackStack
        {
            get { return Enumerable.Reverse(back).ToList(); }
        }

        public JournalEntry RemoveBackEntry()
        {
            var entry = back[back.Count - 1];
            back.RemoveAt(back.Count - 1);
            return entry;
        }

        /// <summary>
        /// Navigation runs at once, inside this call, unless another one is already running, and it
        /// always returns true. On the phone, navigation is asynchronous and Navigate returns
        /// before the page is shown.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Run(() => Show(Create(source), source, NavigationMode.New));
            return true;
        }

        /// <summary>Shows the same page instance again.</summary>
        public void GoBack()
        {
            Run(() =>
            {
                var entry = RemoveBackEntry();
                Show(entry.Page, entry.Source, NavigationMode.Back);
            });
        }

        internal void Reactivate()
        {
            var page = (PhoneApplicationPage)frame.Content;
            Run(() => page.NavigatedTo(new NavigationEventArgs(Source, NavigationMode.Back)));
        }

        void Run(Action navigation)
        {
            queued.Enqueue(navigation);
            if (navigating)
                return;
            navigating = true;
            try
            {
                while (queued.Count > 0 && Device.Ended == null)
                    queued.Dequeue()();
            }
            finally
            {
                navigating = false;
                queued.Clear();
            }
        }

        void Show(PhoneApplicationPage page, Uri source, NavigationMode mode)
        {
            var old = frame.Content as PhoneApplicationPage;
            var args = new NavigationEventArgs(source, mode);
            if (old != null)
            {
                if (mode == NavigationMode.New)
                    back.Add(new JournalEntry { Page = old, Source = Source });
                old.NavigatedFrom(args);
            }
            Source = source;
            frame.Content = page;
            frame.OnNavigated(args);
            page.NavigationService = this;
            page.NavigationContext = new NavigationContext(source);
            page.NavigatedTo(args);
            // Every page gets a fixed 480 by 800 size here, whatever the device's resolution
            // setting; the phone sizes the page to its screen.
            if (page.Content is FrameworkElement)
                ((FrameworkElement)page.Content).Show(480, 800);
        }

        /// <summary>
        /// "/X.xaml" is a page of the app, "/Asm;component/X.xaml" a page of assembly Asm; the page
        /// class is the XAML's x:Class. A page whose assembly is not here is an empty placeholder.
        /// </summary>
        static PhoneApplicationPage Create(Uri source)
        {
            var path = source.OriginalString.Split('?')[0];
            int component = path.IndexOf(";component/");
            var name = component < 0 ? Application.Current.GetType().Assembly.GetName().Name : path.Substring(1, component - 1);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            var xaml = assembly == null ? null : assembly.GetManifestResourceStream(component < 0 ? "/" + name + ";component" + path : path);
            if (xaml == null)
                return new PhoneApplicationPage();
            var type = assembly.GetType((string)XDocument.Load(xaml).Root.Attribute(XamlLoader.X + "Class"));
            return (PhoneApplicationPage)Activator.CreateInstance(type);
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }

        internal void NavigatedFrom(NavigationEventArgs e)
        {
            OnNavigatedFrom(e);
        }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        public PhoneApplicationFrame()
        {
            Service = new NavigationService(this);
        }

        internal NavigationService Service { get; private set; }

        public Uri CurrentSource
        {
            get { return Service.Source; }
        }

        public event EventHandler<NavigationEventArgs> Navigated;
        /// <summary>
        /// Never raised in this stub. The phone raises it when a navigation fails, whereas here a
        /// page that cannot be found becomes an empty placeholder.
        /// </summary>
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool Navigate(Uri source)
        {
            return Service.Navigate(source);
        }

        /// <summary>The phone's input: Back goes back, or closes the app with no page behind.</summary>
        public void BackKey()
        {
            if (Service.CanGoBack)
                Service.GoBack();
            else
                PhoneApplicationService.Current.Close();
        }

        internal void OnNavigated(NavigationEventArgs e)
        {
            if (Navigated != null)
                Navigated(this, e);
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        /// <summary>The phone's input: the app starts.</summary>
        public void Launch()
        {
            if (Launching != null)
                Launching(this, new LaunchingEventArgs());
        }

        /// <summary>The phone's input: the user leaves the app (Start key, browser).</summary>
        public void Leave()
        {
            if (Deactivated != null)
                Deactivated(this, new DeactivatedEventArgs());
        }

        /// <summary>The phone's input: the user comes back; the current page is shown again.</summary>
        public void Return()
        {
            if (Activated != null)
                Activated(this, new ActivatedEventArgs());
            var frame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (frame != null)
                frame.Service.Reactivate();
        }

        internal void Close()
        {
            if (Closing != null)
                Closing(this, new ClosingEventArgs());
            Device.End("closed");
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>
        /// Only PhysicalScreenResolution is known here, read from the device setting as
        /// WIDTHxHEIGHT, so "720x1280" gives Size(720, 1280). Any other name returns false, whereas
        /// the phone also knows names such as DeviceName and DeviceManufacturer.
        /// </summary>
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            var resolution = propertyName == "PhysicalScreenResolution" ? Device.Setting(propertyName) : null;
            propertyValue = null;
            if (resolution == null)
                return false;
            var parts = resolution.Split('x');
            propertyValue = new Size(double.Parse(parts[0]), double.Parse(parts[1]));
            return true;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }

        /// <summary>The browser opens, which leaves the app.</summary>
        public void Show()
        {
            Device.Record("browser: " + Uri);
            PhoneApplicationService.Current.Leave();
        }
    }
}

namespace Windows.System.Threading
{
    public static class ThreadPool
    {
        /// <summary>
        /// The handler gets null where Windows passes the work item's IAsyncAction, and a Task
        /// comes back instead of an IAsyncAction. Each task is also kept in Device.Pending.
        /// </summary>
        public static Task RunAsync(Action<object> handler)
        {
            var work = Task.Run(() => handler(null));
            lock (Device.Pending)
                Device.Pending.Add(work);
            return work;
        }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlDecode(string url)
        {
            return WebUtility.UrlDecode(url);
        }
    }
}

namespace System.Xml
{
    /// <summary>Reads a relative name from the app's folder.</summary>
    public class XmlXapResolver : XmlUrlResolver
    {
        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            return new Uri(Path.Combine(AppContext.BaseDirectory, relativeUri));
        }
    }
}
