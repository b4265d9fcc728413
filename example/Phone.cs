// The phone's part: a fresh install of the app on a device folder, its start, the user's input
// and the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Regulatory;
using Stubs;

namespace Example
{
    /// <summary>
    /// Holds one session with the app: the constructor loads the device folder and empties storage,
    /// Start builds App and opens the first page, and each Do applies one input and then Flush
    /// prints what Device collected followed by the current page.
    /// </summary>
    public class Phone
    {
        /// <summary>
        /// Receives all printed output; every Flush writes the log lines and then either the end
        /// reason or the page.
        /// </summary>
        readonly TextWriter output;

        /// <summary>Reads the device folder and empties the app's isolated storage.</summary>
        public Phone(string deviceFolder, TextWriter output)
        {
            this.output = output;
            // Device keeps its state in static fields, so a second Phone replaces everything the
            // first one loaded.
            Device.Load(deviceFolder);
            // Emptying the store removes files from earlier runs, such as DPP files that NCopyFile
            // copied in.
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (var file in store.GetFileNames())
                store.DeleteFile(file);
        }

        public bool Ended
        {
            // Device.End sets a reason only once, and Start clears it, so this stays true until
            // the next launch.
            get { return Device.Ended != null; }
        }

        static PhoneApplicationFrame Frame
        {
            get { return App.RootFrame; }
        }

        /// <summary>Creates App, raises Launching and opens the page, by default the manifest's.</summary>
        public void Start(string uri = null)
        {
            // Each start is a new process: the app's static state begins afresh.
            typeof(App).GetField("viewModel", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            App.TitlePanelChildrenToBeRemoved = true;
            // Without this reset, a relaunch after the app ended would leave Ended true, and Do
            // would stop at once.
            Device.Ended = null;
            new App();
            PhoneApplicationService.Current.Launch();
            if (uri == null)
            {
                var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
                // Takes the first DefaultTask element and adds a leading slash, so
                // NavigationPage="MainPage.xaml" gives "/MainPage.xaml"; First throws if the
                // manifest has no DefaultTask.
                uri = "/" + manifest.Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            }
            Frame.Navigate(new Uri(uri, UriKind.Relative));
            // The first screen is printed here, so callers see it before any command.
            Flush();
        }

        /// <summary>Runs one command and prints what follows; false once the app has ended or on quit.</summary>
        public bool Do(string line)
        {
            // Splits into at most two pieces, so "type 0 hello world" gives the command "type"
            // with the argument "0 hello world", and parts then becomes "0" and "hello world",
            // which keeps spaces in typed text.
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var argument = words.Length > 1 ? words[1] : string.Empty;
            var parts = argument.Split(new[] { ' ' }, 2);
            switch (words[0])
            {
                case "launch":
                    // Start already flushes, so this case returns early instead of reaching the
                    // Flush below.
                    Start(argument);
                    return !Ended;
                case "tap":
                    Named(argument).Touch();
                    break;
                case "link":
                    // Matches a link by its rendered text from Text, nested runs included; First
                    // throws when no visible link matches.
                    Visible().OfType<RichTextBox>().SelectMany(r => r.Blocks.OfType<Paragraph>()).SelectMany(p => p.Inlines.OfType<Hyperlink>())
                        .First(h => Text(h.Inlines) == argument).Touch();
                    break;
                case "select":
                    ((ListBox)Named(parts[0])).SelectedIndex = int.Parse(parts[1]);
                    break;
                case "type":
                    // The index counts visible text boxes in depth-first order, so "type 1 abc"
                    // fills the second one; setting Text lets two-way bindings write the value
                    // back.
                    Visible().OfType<TextBox>().ElementAt(int.Parse(parts[0])).Text = parts.Length > 1 ? parts[1] : string.Empty;
                    break;
                case "enter":
                    Named(argument).PointerEnter();
                    break;
                case "leave-pointer":
                    Named(argument).PointerLeave();
                    break;
                case "back":
                    Frame.BackKey();
                    break;
                case "leave":
                    PhoneApplicationService.Current.Leave();
                    break;
                case "return":
                    PhoneApplicationService.Current.Return();
                    break;
                case "show":
                    // Does nothing itself, so the Flush below simply reprints the screen.
                    break;
                case "quit":
                    // Returns before Flush, so nothing more is printed.
                    return false;
                default:
                    // The exception reaches the caller; Program prints its message and reads the
                    // next line.
                    throw new ArgumentException("unknown command " + words[0]);
            }
            Flush();
            return !Ended;
        }

        /// <summary>Waits for work on the pool, prints what the phone showed, then the screen.</summary>
        void Flush()
        {
            Task[] pending;
            // Copies the list under the lock so pool threads can keep adding tasks while this
            // waits; tasks added after the copy are not waited for.
            lock (Device.Pending)
                pending = Device.Pending.ToArray();
            Task.WaitAll(pending);
            // Device.Record takes the same lock, so no line can arrive between printing and
            // clearing.
            lock (Device.Log)
            {
                Device.Log.ForEach(output.WriteLine);
                Device.Log.Clear();
            }
            if (Ended)
            {
                // Once the app has ended, the reason replaces the page, because the frame's
                // content is no longer printed.
                output.WriteLine("app: " + Device.Ended);
                return;
            }
            output.WriteLine("page: " + Frame.CurrentSource);
            Print((FrameworkElement)Frame.Content);
        }

        /// <summary>
        /// Walks in pre-order from the page; a collapsed element hides its whole subtree, even
        /// children that are visible themselves.
        /// </summary>
        IEnumerable<FrameworkElement> Visible(FrameworkElement element = null)
        {
            element = element ?? (FrameworkElement)Frame.Content;
            if (element.Visibility == Visibility.Collapsed)
                return Enumerable.Empty<FrameworkElement>();
            return new[] { element }.Concat(element.LogicalChildren().SelectMany(Visible));
        }

        FrameworkElement Named(string name)
        {
            // Returns the first visible match in walk order, so an element that exists but sits
            // under a collapsed parent is reported as not on the screen.
            var element = Visible().FirstOrDefault(e => e.Name == name);
            if (element == null)
                throw new ArgumentException(name + " is not on the screen");
            return element;
        }

        /// <summary>
        /// The first matching case wins; an empty TextBlock or TextBox falls through to the last
        /// branch and prints only its logical children.
        /// </summary>
        void Print(FrameworkElement element)
        {
            if (element.Visibility == Visibility.Collapsed)
                return;
            var text = element as TextBlock;
            var box = element as TextBox;
            var button = element as ButtonBase;
            var image = element as Image;
            var rich = element as RichTextBox;
            var list = element as ItemsControl;
            if (text != null && !string.IsNullOrEmpty(text.Text))
                output.WriteLine(text.Text + Colour(element));
            else if (box != null && !string.IsNullOrEmpty(box.Text))
                output.WriteLine(box.Text);
            else if (button != null)
                output.WriteLine("[" + button.Name + ": " + button.Content + "]" + Colour(element));
            else if (image != null && image.Source is BitmapImage)
                output.WriteLine("image: " + ((BitmapImage)image.Source).Bytes.Length + " bytes");
            else if (rich != null)
                output.Write(string.Concat(rich.Blocks.OfType<Paragraph>().Select(p => Text(p.Inlines))));
            else if (list != null)
            {
                // Each visible row prints as one line of its visible TextBlocks, for example "*
                // Apn On" for a selected row; other elements inside rows, such as buttons, are not
                // printed.
                foreach (var row in list.LogicalChildren().Where(r => r.Visibility == Visibility.Visible))
                {
                    var selected = row is ListBoxItem && ((ListBoxItem)row).IsSelected;
                    output.WriteLine((selected ? "* " : "  ") + string.Join(" ", Visible(row).OfType<TextBlock>().Select(t => t.Text)));
                }
            }
            else
            {
                foreach (var child in element.LogicalChildren())
                    Print(child);
            }
        }

        static string Colour(FrameworkElement element)
        {
            // Only a solid brush adds its colour; other brushes and a missing Foreground add
            // nothing.
            var brush = element.Foreground as SolidColorBrush;
            return brush == null ? string.Empty : " " + brush.Color;
        }

        /// <summary>Rich text, with links in brackets.</summary>
        static string Text(IEnumerable<Inline> inlines)
        {
            // A Run "See ", a Hyperlink around "terms" and a LineBreak give "See [terms]\n"; any
            // other inline adds nothing.
            return string.Concat(inlines.Select(i =>
                i is Run ? ((Run)i).Text
                : i is Hyperlink ? "[" + Text(((Hyperlink)i).Inlines) + "]"
                : i is LineBreak ? "\n" : string.Empty));
        }
    }
}
