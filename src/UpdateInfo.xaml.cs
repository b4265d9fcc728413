using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.Windows.Navigation;
using System.Diagnostics.CodeAnalysis;

namespace Regulatory
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Excessive coupling produced by Microsoft Mango")]
    public partial class UpdateInfo : PhoneApplicationPage
    {
        public UpdateInfo()
        {
            this.InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The page has no content of its own. When it is reached by Back, it leaves straight
            // away, terminating the app if there is no page behind it, and opens nothing.
            if (e.NavigationMode == NavigationMode.Back)
            {
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
                else
                {
                    Application.Current.Terminate();
                }
                return;
            }

            // Opens the update site in the system browser, which leaves this app.
            WebBrowserTask task = new WebBrowserTask();
            task.Uri = new Uri(@"http://www.microsoft.com/mobile/lumia-update", UriKind.Absolute);
            task.Show();
        }
    }
}
