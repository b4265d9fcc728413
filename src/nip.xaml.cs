/*
 * Builds a rich-text page from resource paragraphs whose placeholders in braces are filled by
 * RichTextItem entries keyed by placeholder text. On every navigation, each item is
 * re-initialized, the blocks are cleared and rebuilt through RichTextItem.BuildParagraph, and
 * analytics are logged. Text is shrunk on 1080x1920 screens.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Regulatory.Resources;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace Regulatory
{
    public partial class nip : PhoneApplicationPage
    {
        string pattern;
        List<string> Paragraphs;
        Dictionary<string, RichTextItem> Items;

        // Constructor
        public nip()
        {
            // Matches an opening brace, one or more characters other than '}', and a closing
            // brace, such as "{0}".
            pattern = @"[{][^}]+[}]";

            Paragraphs = new List<string>
            {
                AppResources.NwwpFUEBetterTogetherText
            };

            // The keys must match the placeholders exactly as they appear in the paragraph text.
            Items = new Dictionary<string, RichTextItem>
            {
                {"{0}", new RichTextItem
                {
                    LinkName = "MoreInfoOnline",
                    Text = AppResources.NwwpFUEBetterTogetherFindOutMoreInfoLinkText.Trim(),
                    UriString = "http://www.microsoft.com/mobile/privacy"
                }
                }
            };

            InitializeComponent();

            //Use a smaller font size on 1080x1920 screens
            object physicalScreenResolution;
            if (DeviceExtendedProperties.TryGetValue("PhysicalScreenResolution", out physicalScreenResolution)
                && (Size)physicalScreenResolution == new Size(1080, 1920))
            {
                // 80% of the default size.
                RichTextContent.FontSize *= 0.8;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            App.CurrentScreen = "NokiaImprovementProgramPage";

            //To support re-navigation in small amount memory environment
            foreach (var item in Items.Values)
            {
                item.Initialize();
            }

            // Clearing first keeps repeated navigations from adding duplicate paragraphs.
            RichTextContent.Blocks.Clear();
            foreach (var paragraph in Paragraphs)
            {
                RichTextContent.Blocks.Add(RichTextItem.BuildParagraph(paragraph, this.pattern, this.Items));
            }

            App.AnalyticsUserLog("PageOpened");
        }
    }
}
