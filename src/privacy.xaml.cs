using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using Regulatory.Resources;

namespace Regulatory
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Scollbar issue in Xaml page")]
    public partial class privacy : PhoneApplicationPage
    {
        /// <summary>
        /// Matches an opening brace, one or more characters other than a closing brace, and a
        /// closing brace, as in {3}. An empty {} is not a token.
        /// </summary>
        private string pattern = @"[{][^}]+[}]";

        /// <summary>
        /// The first entry is a resource text that may embed tokens. The other three are bare
        /// tokens, and each renders as a paragraph holding just that item.
        /// </summary>
        private List<string> Paragraphs = new List<string> { AppResources.NwwpAdditionalInfoWeCareDialogText, @"{3}", @"{4}", @"{5}"};

        private Dictionary<string, RichTextItem> Items =
            new Dictionary<string, RichTextItem>()
            {
                { @"{0}", new RichTextItem() { LinkName = "NokiaTermsOfUse", Text = AppResources.NwwpAdditionalInfoServiceTermsLinkTextblockText.Trim(), UriString = @"http://www.microsoft.com/mobile/serviceterms" } },
                { @"{1}", new RichTextItem() { LinkName = "PrivacyPolicy", Text = AppResources.NwwpAdditionalPrivacyPolicyLinkTextblockText.Trim(), UriString = @"http://www.microsoft.com/mobile/privacypolicy" } },
                { @"{2}", new RichTextItem() { LinkName = "MobilePrivacyPolicy", Text = AppResources.NwwpAdditionalInfoNokiaLinkText.Trim(), UriString = @"http://www.microsoft.com/mobile/privacy" } },
                { @"{3}", new RichTextItem() { LinkName = "NokiaImprovementProgram", Text = AppResources.NwwpAdditionalInfoNokiaImprovementProgramText.Trim(), UriString = @"/nip.xaml" } }, 
                { @"{4}", new RichTextItem() { LinkName = "WindowsPhoneSWLicenseTerms", Text = AppResources.NwwpAdditionalInfoWindowsSWLicenceText.Trim(), UriString = @"http://www.microsoft.com/mobile/wpslt" } }, 
                { @"{5}", new RichTextItem() { LinkName = "CopyrightNotices", Text = AppResources.NwwpAdditionalInfoCopyrightNoticesText.Trim(), UriString = @"http://www.microsoft.com/mobile/opensource/legalnotice" } },
            };

        public privacy()
        {
            InitializeComponent();

            object res;
            if (DeviceExtendedProperties.TryGetValue("PhysicalScreenResolution", out res))
            {
                // On a 1080 by 1920 physical screen the text shrinks to 80 percent, so a font size
                // of 20 becomes 16.
                if ((Size)res == new Size(1080, 1920))
                {
                    PrivacyInfo.FontSize *= 0.8;
                }
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            App.CurrentScreen = "PoliciesAndAgreemenetsPage";

            string legalnotice = "legalnotice";
            // Without this query value, the path segment defaults to the word legalnotice, which
            // gives the same address as the field initializer.
            if (NavigationContext.QueryString.ContainsKey("legalnotice"))
            {
                legalnotice = NavigationContext.QueryString["legalnotice"];
            }

            Items[@"{5}"] = new RichTextItem() { LinkName = "CopyrightNotices", Text = AppResources.NwwpAdditionalInfoCopyrightNoticesText.Trim(), UriString = string.Format(@"http://www.microsoft.com/mobile/opensource/{0}", legalnotice) };

            // This must run before the paragraphs are built, because Initialize creates each Link
            // and BuildParagraph inserts Link for any item with a URI string.
            foreach (var value in Items.Values)
            {
                value.Initialize();
            }

            // Clearing first stops a repeat visit to the page from appending the paragraphs a
            // second time.
            PrivacyInfo.Blocks.Clear();
            foreach (var item in Paragraphs)
            {
                PrivacyInfo.Blocks.Add(RichTextItem.BuildParagraph(item, pattern, Items));
            }

            App.AnalyticsUserLog("PageOpened");
        }
    }

    public class RichTextItem
    {
        private string linkname;
        public string LinkName
        {
            get { return linkname; }
            set { linkname = value; }
        }

        private Hyperlink link;
        public Hyperlink Link
        {
            get { return link; }
            private set { link = value; }
        }

        private string text;
        public string Text 
        {
            get { return text; }
            set { text = value; }
        }

        private string uriString;
        public string UriString
        {
            get { return uriString; }
            set { uriString = value; }
        }

        private Uri uri;
        public Uri Uri
        {
            get { return uri; }
            private set { uri = value; }
        }

        public RichTextItem()
        {
            Link = null;
            Text = string.Empty;
            UriString = string.Empty;
            Uri = null;
        }

        /// <summary>
        /// Creates a fresh Hyperlink on each call and subscribes Link_Click to it. A string
        /// starting with http becomes an absolute URI and anything else becomes a relative one,
        /// such as the page path in item {3}. A blank or malformed string leaves Uri null; the link
        /// still shows but only logs when clicked.
        /// </summary>
        public void Initialize()
        {
            Link = new Hyperlink();
            Link.Inlines.Add(Text);

            if (string.IsNullOrWhiteSpace(UriString))
            {
                Uri = null;
            }
            else
            {
                try
                {
                    Uri = new Uri(UriString, UriString.StartsWith("http") ? UriKind.Absolute : UriKind.Relative);
                }
                catch (UriFormatException)
                {
                    Uri = null;
                }
            }

            Link.Click += Link_Click;
            Link.MouseOverForeground = Application.Current.Resources["PhoneAccentBrush"] as SolidColorBrush;
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            // Logging comes first, so a click is recorded even when there is no URI to open.
            App.AnalyticsUserLog(LinkName + "_Click");

            if (Uri == null)
            {
                return;
            }

            // Absolute URIs open in the browser, and relative ones are navigated within the app's
            // own frame.
            if (Uri.IsAbsoluteUri)
            {
                WebBrowserTask task = new WebBrowserTask();
                task.Uri = Uri;
                task.Show();
                return;
            }

            App.RootFrame.Navigate(Uri);
        }

        /// <summary>
        /// Walks the text from left to right, adding the plain text before each token and then the
        /// token's replacement. The replacement is the item's Link when it has a URI string, its
        /// Text when that string is blank, or the token itself when no item has that key. Example:
        /// "See {1} and {9}." gives "See ", the {1} link, " and ", "{9}", "." and a closing
        /// LineBreak.
        /// </summary>
        public static Paragraph BuildParagraph(string text, string pattern, Dictionary<string, RichTextItem> Items)
        {
            Regex re = new Regex(pattern);

            Paragraph paragraph = new Paragraph();

            int startPosition = 0;

            while (re.IsMatch(text, startPosition))
            {
                Match m = re.Match(text, startPosition);

                paragraph.Inlines.Add(text.Substring(startPosition, m.Index - startPosition));

                if (Items.ContainsKey(m.Value))
                {
                    if (string.IsNullOrWhiteSpace(Items[m.Value].UriString))
                    {
                        paragraph.Inlines.Add(Items[m.Value].Text);
                    }
                    else
                    {
                        paragraph.Inlines.Add(Items[m.Value].Link);
                    }
                }
                else
                {
                    paragraph.Inlines.Add(m.Value);
                }

                // Resuming after the match always moves forward, since every match is at least
                // three characters long.
                startPosition = m.Index + m.Length;
            }

            paragraph.Inlines.Add(text.Substring(startPosition));
            paragraph.Inlines.Add(new LineBreak());

            return paragraph;
        }
    }
}
