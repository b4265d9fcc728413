/*
 * Shows a page of regulatory information and also routes launch URIs. When the decoded navigation
 * URI carries one of several encodedLaunchUri markers, the page hides its own layout and forwards
 * to a survey, notification, reboot note, privacy, color variant or support page. Otherwise it
 * loads the regulatory data through the shared App.ViewModel and picks which panels to show,
 * depending on whether the query string says launch=outside. Back stack entries are cleared after
 * a normal load, and also when leaving for a page whose URI holds the purgeBackStack or survey
 * markers.
 */
namespace Regulatory
{
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Info;
    using NrsRuntime;
    using System;
    using System.Collections.Generic;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Set from the launch query value in OnNavigatedTo and reset to false in every
        /// OnNavigatedFrom, so each visit works it out afresh.
        /// </summary>
        bool globalLaunch = false;
        /// <summary>
        /// Registry path and value name used only by the constructor's consent write on OS major
        /// version 10 or later.
        /// </summary>
        readonly string NOKIA_ANALYTICS_KEY = @"Software\OEM\Nokia\Analytics";
        readonly string CONSENT_KEY = "ConsentStatus";

        Dictionary<string, string> appParams = new Dictionary<string, string>();
        Dictionary<string, string> sessionParams = new Dictionary<string, string>();

        public MainPage()
        {
            InitializeComponent();

            // The panel visibility chosen in OnNavigatedTo reads the availability flags that the
            // Load calls set on this same view model instance.
            DataContext = App.ViewModel;

            var ver = Environment.OSVersion.Version;

            // On major version 10 or later the policies link panel is collapsed here, and
            // OnNavigatedTo collapses it again on every branch that shows the page.
            if (ver.Major >= 10)
            {
                PrivacyLinkPanel.Visibility = System.Windows.Visibility.Collapsed;

                CNrsRuntime nrsRuntime = new CNrsRuntime();
                // The write happens only if the key already exists. It stores a string made of the
                // "2|" prefix followed by the milliseconds value from
                // GetUnixTimeStampMilliseconds.
                if (nrsRuntime.RegKeyExists(NOKIA_ANALYTICS_KEY))
                {
                    // String datatype.
                    nrsRuntime.SetRegDwordString(NOKIA_ANALYTICS_KEY, CONSENT_KEY, "2|" + GetUnixTimeStampMilliseconds());
                }
            }

            // First do font setting
            object value;
            // If the property cannot be read, no scaling takes place. The value is cast to Size,
            // so the property is expected to hold a Size.
            if (DeviceExtendedProperties.TryGetValue("PhysicalScreenResolution", out value))
            {
                // Only an exact 1080x1920 match shrinks the text and the info rectangle to 80
                // percent. For example, a font size of 20 becomes 16.
                if ((Size)value == new Size(1080, 1920))
                {
                    var scale = 0.8;
                    // The scaling runs once for each page instance, starting from the sizes set in
                    // XAML, so the sizes do not shrink again on later visits to the same instance.
                    ReleaseInfoHeader.FontSize *= scale;
                    ReleaseInfoText.FontSize *= scale;
                    PoliciesAndAgreements.FontSize *= scale;
                    EnhancementsInfoText.FontSize *= scale;
                    CountryOfOrigin.FontSize *= scale;
                    SARTextICNIRP.FontSize *= scale;
                    MaxSARICNIRP.FontSize *= scale;
                    SARTextIndia.FontSize *= scale;
                    MaxSARIndia.FontSize *= scale;

                    InfoRectangle.Width *= scale;
                    InfoRectangle.Height *= scale;
                }
            }
        }

        /// <summary>
        /// Tapping the release info opens the update info page inside this app's navigation.
        /// </summary>
        private void ReleaseInfo_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
	    NavigationService.Navigate(new Uri("/UpdateInfo.xaml", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// These hover handlers swap the link colour between the theme accent and the theme
        /// foreground brushes from the application resources.
        /// </summary>
        private void PoliciesAndAgreements_MouseEnter(object sender, MouseEventArgs e)
        {
            Color color = (Color)Application.Current.Resources["PhoneAccentColor"];
            PoliciesAndAgreements.Foreground = new SolidColorBrush(color);
        }

        private void PoliciesAndAgreements_MouseLeave(object sender, MouseEventArgs e)
        {
            Color color = (Color)Application.Current.Resources["PhoneForegroundColor"];
            PoliciesAndAgreements.Foreground = new SolidColorBrush(color);
        }

        private void PoliciesAndAgreements_Click(object sender, RoutedEventArgs args)
        {
            NavigationService.Navigate(new Uri("/privacy.xaml", UriKind.RelativeOrAbsolute));
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Here e.Uri is the destination. It is URL-decoded so that the markers still match
            // when the target URI was percent-encoded.
            string uri = System.Net.HttpUtility.UrlDecode(e.Uri.ToString());

            // Any of these three destinations removes the back entries present at this moment, so
            // pressing Back from there does not return through them.
            if (uri.Contains("purgeBackStack"))
            {
                PurgeBackEntries();
            }
            else if (uri.Contains("/NPSSurvey;component/NetPromoterScore.xaml"))
            {
                PurgeBackEntries();
            }
            else if (uri.Contains("/NPSSurvey;component/NotificationPage.xaml"))
            {
                PurgeBackEntries();
            }

            // The flag is cleared so that the next OnNavigatedTo reads the launch query again.
            globalLaunch = false;
        }

        private string GetUnixTimeStampMilliseconds()
        {
            // The result is whole milliseconds since the Unix epoch in UTC, truncated by the long
            // cast and formatted as a decimal string.
            DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return ((long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds).ToString();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            App.CurrentScreen = "MainPage";

            var uri = System.Net.HttpUtility.UrlDecode(e.Uri.ToString());

            // The branches are tested in order and the first match wins. Each one collapses
            // LayoutRoot so this page's content does not show while the app forwards to the target
            // page.
            if (uri.Contains("encodedLaunchUri=nokiafeedback://app/?"))
            {
                LayoutRoot.Visibility = Visibility.Collapsed;

                string[] parsedQuery = uri.Split('?');
                uri = parsedQuery[parsedQuery.Length - 1];

                //Feedback :- nokiafeedback://app/? with params
                App.RootFrame.Navigate(new Uri("/NPSSurvey;component/NetPromoterScore.xaml?" + uri, UriKind.Relative));
            }
            else if (uri.Contains("encodedLaunchUri=nokiafeedback://consent"))
            {
                LayoutRoot.Visibility = Visibility.Collapsed;

                //Feedback :- Consent
                App.RootFrame.Navigate(new Uri("/NPSSurvey;component/NetPromoterScore.xaml?launchNACConsent=true", UriKind.Relative));
            }
            else if (uri.Contains("encodedLaunchUri=nokiafeedback://device/?"))
            {
                LayoutRoot.Visibility = Visibility.Collapsed;

                string[] parsedQuery = uri.Split('?');
                // Like the feedback branch, only the segment after the last '?' is forwarded, here
                // to the notification page.
                uri = parsedQuery[parsedQuery.Length - 1];

                //Feedback :- nokiafeedback://device/? with params
                App.RootFrame.Navigate(new Uri("/NPSSurvey;component/NotificationPage.xaml?" + uri, UriKind.Relative));
            }
            else if (uri.Contains("encodedLaunchUri=nokiacommonui://reboot/?v=1.0"))
            {
                LayoutRoot.Visibility = Visibility.Collapsed;

                // If coming from OTA FOTA
                App.RootFrame.Navigate(new Uri("/FUELib;component/Pages/NotePage.xaml?Reboot", UriKind.Relative));
            }
            else if (uri.Contains("encodedLaunchUri=nokiacommonui://policies"))
            {
                LayoutRoot.Visibility = Visibility.Collapsed;

                // privacy page is launched outside; only a "?" after the link starts its query
                if (uri.Substring(uri.IndexOf("nokiacommonui://policies")).Contains("?"))
                {
                    var parsedQuery = uri.Split('?');
                    var query = parsedQuery[parsedQuery.Length - 1];

                    uri = string.Format("/Regulatory;component/privacy.xaml?purgeBackStack&{0}", query);
                }
                else
                {
                    uri = string.Format("/Regulatory;component/privacy.xaml?purgeBackStack");
                }

                App.RootFrame.Navigate(new Uri(uri, UriKind.Relative));
            }
            else if (uri.Contains("encodedLaunchUri=nokiacommonui://colorvariant"))
            {
                LayoutRoot.Visibility = Visibility.Collapsed;
                // color variant is launched outside
                App.RootFrame.Navigate(new Uri("/Regulatory;component/ColorVariantPage.xaml", UriKind.Relative));
            }
            else if (uri.Contains("encodedLaunchUri=regui:ShowPage?Des=/regui;component/MainPage.xaml?operator=CMCC&path=SMS"))
            {
                LayoutRoot.Visibility = Visibility.Collapsed;
                //Launch from contact support Management scene
                App.RootFrame.Navigate(new Uri("/regui;component/MainPage.xaml?operator=CMCC&path=SMS", UriKind.Relative));
            }
            else
            {
                var ver = Environment.OSVersion.Version;

                var ret = string.Empty;

                try
                {
                    // With no launch key, ret stays empty and globalLaunch is false. Equals is an
                    // ordinal, case-sensitive test, so only the exact value "outside" counts as an
                    // outside launch.
                    if (NavigationContext.QueryString.ContainsKey(@"launch"))
                        ret = NavigationContext.QueryString[@"launch"];
                    globalLaunch = ret.Equals(@"outside");
                }
                catch (Exception ex)
                {
                    ret = string.Empty;
                    globalLaunch = false;
                }

                // These loads must come before the checks below, which read DPPImage_Available and
                // SAR_Available.
                App.ViewModel.LoadOBAList();
                App.ViewModel.LoadIdList();
                App.ViewModel.LoadCountryOfOriginInfo();
                App.ViewModel.LoadDPPImage();
                App.ViewModel.LoadSARInfo();

                if (globalLaunch)
                {
                    // On an outside launch with DPP or SAR data, only those items are shown and
                    // the title and info panels are hidden. Without either, the full layout is
                    // shown but DPP and SAR stay collapsed.
                    if (App.ViewModel.DPPImage_Available || App.ViewModel.SAR_Available)
                    {
                        try
                        {
                            // App.TitlePanelChildrenToBeRemoved makes the first title child be
                            // removed only once across page instances. If RemoveAt throws, the
                            // flag stays set and the layout steps still run.
                            if (ver.Major >= 10 && App.TitlePanelChildrenToBeRemoved)
                            {
                                TitlePanel.Children.RemoveAt(0);
                                App.TitlePanelChildrenToBeRemoved = false;
                            }
                        }
                        catch (Exception ex)
                        {

                        }

                        TitlePanel.Visibility = System.Windows.Visibility.Collapsed;

                        PrivacyLinkPanel.Visibility = System.Windows.Visibility.Collapsed;
                        EnhancementsInfoPanel.Visibility = System.Windows.Visibility.Collapsed;
                        MoreInfoPanel.Visibility = System.Windows.Visibility.Collapsed;

                        DPPImage.Visibility = App.ViewModel.DPPImage_Available ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                        SARPanel.Visibility = App.ViewModel.SAR_Available ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        try
                        {
                            if (ver.Major >= 10 && App.TitlePanelChildrenToBeRemoved)
                            {
                                TitlePanel.Children.RemoveAt(0);
                                App.TitlePanelChildrenToBeRemoved = false;
                            }
                        }
                        catch (Exception ex)
                        {

                        }

                        TitlePanel.Visibility = System.Windows.Visibility.Visible;

                        //PNV-57847: Need to remove the "Policies and agreements"
                        if (ver.Major >= 10)
                        {
                            PrivacyLinkPanel.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            PrivacyLinkPanel.Visibility = System.Windows.Visibility.Visible;
                        }

                        EnhancementsInfoPanel.Visibility = System.Windows.Visibility.Visible;
                        MoreInfoPanel.Visibility = System.Windows.Visibility.Visible;

                        DPPImage.Visibility = System.Windows.Visibility.Collapsed;
                        SARPanel.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else // Which means launching from settings
                {
                    try
                    {
                        if (ver.Major >= 10 && App.TitlePanelChildrenToBeRemoved)
                        {
                            TitlePanel.Children.RemoveAt(0);
                            App.TitlePanelChildrenToBeRemoved = false;
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                    // Unlike the outside branch with no data, this settings path shows DPP and SAR
                    // whenever they are available, next to the full layout.
                    TitlePanel.Visibility = System.Windows.Visibility.Visible;

                    //PNV-57847: Need to remove the "Policies and agreements"
                    if (ver.Major >= 10)
                    {
                        PrivacyLinkPanel.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        PrivacyLinkPanel.Visibility = System.Windows.Visibility.Visible;
                    }

                    EnhancementsInfoPanel.Visibility = System.Windows.Visibility.Visible;
                    MoreInfoPanel.Visibility = System.Windows.Visibility.Visible;

                    DPPImage.Visibility = App.ViewModel.DPPImage_Available ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    SARPanel.Visibility = App.ViewModel.SAR_Available ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }

                // After a normal load every back entry is removed, so this page becomes the root
                // of the navigation journal.
                while (NavigationService.CanGoBack)
                {
                    NavigationService.RemoveBackEntry();
                }
            }
        }

        private void PurgeBackEntries()
        {
            // The count is taken once before the loop because BackStack shrinks with each removal.
            // Each pass then removes the newest entry until that many are gone.
            int count = NavigationService.BackStack.Count();
            for (int n = 0; n < count; n++)
            {
                NavigationService.RemoveBackEntry();
            }
        }

        private void TestOBAsButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the test page through a relative navigation.
            NavigationService.Navigate(new Uri("/TestPage.xaml", UriKind.Relative));
        }
    }
}
