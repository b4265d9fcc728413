/*
 * Chooses a layout direction from the current UI culture: right-to-left when a specific culture's
 * parent is Arabic, Hebrew or Persian, otherwise left-to-right; App applies it to the root frame.
 */
using System.Threading;
using System.Windows;

namespace Regulatory
{
    class FlowDirectionHelper
    {
        public FlowDirection FlowDirection
        {
            get
            {
                var cultureInfo = Thread.CurrentThread.CurrentUICulture;
                if (!cultureInfo.IsNeutralCulture)
                {
                    switch (cultureInfo.Parent.Name)
                    {
                        case "ar":
                        case "he":
                        case "fa":
                            return FlowDirection.RightToLeft;
                    }
                }
                return FlowDirection.LeftToRight;
            }
        }
    }
}
