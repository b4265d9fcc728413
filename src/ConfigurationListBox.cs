/*
 * A list box that binds each row's selection two-way to the item's IsOn property. Selecting or
 * clearing a row updates the item, and a change to the item updates the row.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Regulatory
{
    public class ConfigurationListBox : ListBox
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            ListBoxItem listBoxItem = element as ListBoxItem;

            Binding binding = new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = item,
                Path = new PropertyPath("IsOn")
            };

            if (listBoxItem != null)
            {
                listBoxItem.SetBinding(ListBoxItem.IsSelectedProperty, binding);
            }
        }
    }
}
