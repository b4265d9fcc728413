using System.Windows;
using System.Diagnostics;
using System.Resources;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Nokia.Analytics;
using System.Net.NetworkInformation;

namespace Regulatory
{
    public partial class App : Application
    {
        public static bool TitlePanelChildrenToBeRemoved = true;
        /// <summary>
        /// Screen name sent with every analytics call. Each page sets it on arrival, and the
        /// lifecycle handlers reset it to "AppScreen".
        /// </summary>
        public static string CurrentScreen;
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public static PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Proxy to enable/disable Analytics
        /// </summary>
        public static AnalyticsHandleProxyOverride AnalyticsProxy { get; private set; }

        public string appKey = "YOUR_ANALYTICS_APP_KEY";
        private string appName = "RegulatoryDual";
        private string appVersion = "1.0";

        private static NrsViewModel viewModel = null;

        /// <summary>
        /// A static ViewModel used by the views to bind against.
        /// </summary>
        /// <returns>The NrsViewModel object.</returns>
        public static NrsViewModel ViewModel
        {
            // Created on first access so all pages share one instance. EditSIMFieldPage keeps its
            // SIMFieldInfo here.
            get
            {
                // Delay creation of the view model until necessary
                if (viewModel == null)
                    viewModel = new NrsViewModel();

                return viewModel;
            }
        }

        /// <summary>
        /// Constructor for the Application object: loads App.xaml and creates the root frame.
        /// </summary>
        public App()
        {
            UnhandledException += Application_UnhandledException;
            InitializeComponent();
            InitializePhoneApplication();
        }

        /// <summary>
        /// Log a user activity.
        /// </summary>
        public static void AnalyticsUserLog(string eventId)
        {
            // Handle is null until the analytics instance has been obtained
            if (null != AnalyticsProxy.Handle)
            {
                // AnalyticsProxy must already be assigned by Launching or Activated. Only Handle
                // is checked here.
                AnalyticsProxy.Handle.Logging.LogUserActivity(CurrentScreen, eventId);
            }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            CurrentScreen = "AppScreen";
            // A fresh proxy is built on every launch and activation, with a minimum bundle size of
            // 5 and language "en".
            AnalyticsProxy = new AnalyticsHandleProxyOverride(5, "en");
            AnalyticsProxy.HandleConstructionNotification += delegate(AnalyticsHandleAsyncInstanceArgs args)
            {
                // Runs only once the handle exists. Consent is enabled before Start so the session
                // begins with consent set.
                AnalyticsProxy.Handle.PrivacyInfo.ApplicationSpecificConsent = AnalyticsConsentStatus.Enabled;
                // Start if-and-only-if we get the instance
                AnalyticsProxy.Start(CurrentScreen, null);
            };
            // Use global variable to prevent garbage collection.
            AnalyticsHandle.BeginGetInstanceAsync(appKey, appName, appVersion, AnalyticsProxy);
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            CurrentScreen = "AppScreen";
            // Activation repeats the launch setup but resumes timed events with Activate instead
            // of calling Start.
            AnalyticsProxy = new AnalyticsHandleProxyOverride(5, "en");
            AnalyticsProxy.HandleConstructionNotification += delegate(AnalyticsHandleAsyncInstanceArgs args)
            {
                AnalyticsProxy.Handle.PrivacyInfo.ApplicationSpecificConsent = AnalyticsConsentStatus.Enabled;
                AnalyticsHandle.Activate(CurrentScreen); // Resume timed events
            };
            // Use global variable to prevent garbage collection.
            AnalyticsHandle.BeginGetInstanceAsync(appKey, appName, appVersion, AnalyticsProxy);
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            CurrentScreen = "AppScreen";
            // Suspends through the static handle, not the proxy, so it does not depend on the
            // handle having been obtained.
            AnalyticsHandle.Deactivate(CurrentScreen); // Suspend timed events
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            CurrentScreen = "AppScreen";
            // Relies on AnalyticsProxy having been assigned by Launching or Activated.
            AnalyticsProxy.Stop(CurrentScreen);
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        /// <summary>
        /// Safe to call more than once: the flag makes repeat calls return at once.
        /// </summary>
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();
            // The splash screen stays up until the first navigation completes.
            // CompleteInitializePhoneApplication then sets RootVisual.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
            // Set once at start from the UI culture, for example right-to-left when the parent
            // culture is "ar", "he" or "fa".
            RootFrame.FlowDirection = new FlowDirectionHelper().FlowDirection;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
        #endregion
    }
}
