/*
 * Reads device registry values through CNrsRuntime when the page is navigated to, and fills four
 * sections: a color string, a lifetime counter shown as hours:minutes:seconds, a version built
 * from five DWORDs, and an updater error count with the first failed item. A section's panel is
 * collapsed when its values are absent or blank, so missing data hides the section rather than
 * showing an empty field. After filling, the back stack is emptied and a page-opened event is
 * logged through App.AnalyticsUserLog.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using NrsRuntime;

namespace Regulatory
{
    public partial class ColorVariantPage : PhoneApplicationPage
    {
        /// <summary>
        /// Key paths and value names are passed as (key, name) pairs to the CNrsRuntime Find and
        /// Get methods; most Get calls are guarded by a Find on the same pair.
        /// </summary>
        private readonly string COLOR_INFO_KEY = @"Software\OEM\Nokia\Multivariant\Color";
        private readonly string COLOR_INFO_NAME = "CurrentColor";

        private readonly string LIFETIME_COUNTER_KEY = @"Software\OEM\Nokia\lifetimecounter";
        private readonly string COUNTER_VALUE_NAME = "CounterValue";
        private readonly string COUNTER_ENABLED_NAME = "Enabled";

        private readonly string MODEM_INFO_KEY = @"Software\OEM\Nokia\Info\NVIVersion";
        private readonly string MODEM_INFO_FORMAT_NAME = "Format";
        private readonly string MODEM_INFO_MAJOR_NAME = "Major";
        private readonly string MODEM_INFO_MINOR_NAME = "Minor";
        private readonly string MODEM_INFO_QFE_NAME = "Qfe";
        private readonly string MODEM_INFO_BUILD_NAME = "Build";

        private readonly string NVIUPDATER_KEY = @"Software\OEM\Nokia\NVIUpdater";
        private readonly string ERROR_COUNT_NAME = "ErrorCount";
        private readonly string ERROR_ITEM_NAME = "FirstFailedItem";


        public ColorVariantPage()
        {
            this.InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // App.CurrentScreen must be set before the AnalyticsUserLog call at the end so the
            // logged event is recorded against this page.
            base.OnNavigatedTo(e);
            // Update App Current Screen variable for the Analytics
            App.CurrentScreen = "ColorVariantPage";
            string colorVal;
            int lVal = 0;
            int lHH, lMM, lSS;

            CNrsRuntime lNrsRuntime = new CNrsRuntime();

            // The color shows only when the value exists and holds non-whitespace text; a
            // whitespace-only value collapses the panel like a missing one.
            if (lNrsRuntime.FindRegStringValue(COLOR_INFO_KEY, COLOR_INFO_NAME)) 
            {
                colorVal = lNrsRuntime.GetRegStringValue(COLOR_INFO_KEY, COLOR_INFO_NAME);
                ColorValue.Text = !string.IsNullOrWhiteSpace(colorVal) ? colorVal : string.Empty;
                ColorInfoPanel.Visibility = !string.IsNullOrWhiteSpace(colorVal) ? Visibility.Visible : Visibility.Collapsed; 
            }
            else
            {
                ColorValue.Text = string.Empty;
                ColorInfoPanel.Visibility = Visibility.Collapsed;
            }

            bool lValid = lNrsRuntime.FindRegDwordValue(LIFETIME_COUNTER_KEY, COUNTER_ENABLED_NAME);
            uint lEnabled = lNrsRuntime.GetRegDwordValue(LIFETIME_COUNTER_KEY, COUNTER_ENABLED_NAME);
            // The counter is shown when Enabled is 1 or when Enabled is missing entirely; any
            // other stored value hides the panel.
            if (0x01 == lEnabled || !lValid)
            {
                // lVal stays 0 when CounterValue is missing, so the panel then reads 00:00:00.
                if (lNrsRuntime.FindRegDwordValue(LIFETIME_COUNTER_KEY, COUNTER_VALUE_NAME))
                    lVal = (int) lNrsRuntime.GetRegDwordValue(LIFETIME_COUNTER_KEY, COUNTER_VALUE_NAME);

                // Worked example: lVal 3725 gives 1 hour, 2 minutes and 5 seconds, shown as
                // "01:02:05". Hours do not wrap at 24, so 90000 shows "25:00:00".
                lHH = lVal / 3600;
                lMM = (lVal / 60) % 60;
                lSS = (lVal % 60);
                CounterValue.Text = string.Format("{0:D2}:{1:D2}:{2:D2}", lHH, lMM, lSS);
                LifetimePanel.Visibility = Visibility.Visible; 
            }
            else
            {
                LifetimePanel.Visibility = Visibility.Collapsed; 
            }

            // Text starts empty and the panel visible because each loop step formats onto the text
            // built so far.
            ModemVersion.Text = string.Empty;
            ModemInfoPanel.Visibility = Visibility.Visible; 

            // Modem version info is shown as format:major.minor.qfe.build
            string[] lModemFormat = new string[]{"{0}{1}", "{0}:{1}", "{0}.{1}", "{0}.{1}", "{0}.{1}"};
            string[] lModemInfo = new string[]{MODEM_INFO_FORMAT_NAME, MODEM_INFO_MAJOR_NAME, MODEM_INFO_MINOR_NAME, MODEM_INFO_QFE_NAME, MODEM_INFO_BUILD_NAME};
            for (int i = 0; i < lModemFormat.Length; i++)
            {
                // Any one missing value collapses the whole panel and clears the partial text, so
                // an incomplete version is never displayed.
                if (!lNrsRuntime.FindRegDwordValue(MODEM_INFO_KEY, lModemInfo[i]))
                {
                    // Registry is not found. Modem Info is not accessible.
                    ModemInfoPanel.Visibility = Visibility.Collapsed;
                    ModemVersion.Text = string.Empty;
                    break;
                }
                int lModemInfoVal = (int) lNrsRuntime.GetRegDwordValue(MODEM_INFO_KEY, lModemInfo[i]);
                ModemVersion.Text = string.Format(lModemFormat[i], ModemVersion.Text, lModemInfoVal);
            }

            // A missing ErrorCount is treated as zero.
            int lErrorCount = lNrsRuntime.FindRegDwordValue(NVIUPDATER_KEY, ERROR_COUNT_NAME) ? (int) lNrsRuntime.GetRegDwordValue(NVIUPDATER_KEY, ERROR_COUNT_NAME) : 0;
            if (lErrorCount != 0) 
            {
                ErrorCountPanel.Visibility = Visibility.Visible; 
                ErrorCount.Text = string.Format("{0}", lErrorCount);
            }
            else
            {
                ErrorCountPanel.Visibility = Visibility.Collapsed; 
                ErrorCount.Text = "0";
            }

            String lErrorItem = lNrsRuntime.FindRegStringValue(NVIUPDATER_KEY, ERROR_ITEM_NAME) ? lNrsRuntime.GetRegStringValue(NVIUPDATER_KEY, ERROR_ITEM_NAME) : string.Empty;
            // The failed item is shown only when it is non-blank and the error count is nonzero;
            // otherwise its panel is collapsed and the hidden text is set to "UNKNOWN".
            if (!(string.IsNullOrWhiteSpace(lErrorItem)) && lErrorCount != 0) 
            {
                ErrorItemPanel.Visibility = Visibility.Visible; 
                ErrorItem.Text = lErrorItem;
            }
            else
            {
                ErrorItemPanel.Visibility = Visibility.Collapsed; 
                ErrorItem.Text = "UNKNOWN";
            }

            // Every back entry is removed, so pressing Back from here cannot return to pages
            // opened before this one.
            while (this.NavigationService.CanGoBack) 
            {
                this.NavigationService.RemoveBackEntry();
            }

            // Log user activity
            App.AnalyticsUserLog("PageOpened");
        }
    }
}
