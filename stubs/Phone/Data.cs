// Stand-in for Silverlight's data binding (System.Windows.Data): a dotted path read from the
// binding's Source or the element's data context, followed through INotifyPropertyChanged on each
// step; two-way bindings write the user's changes back.
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace System.Windows.Data
{
    /// <summary>
    /// Silverlight also has OneTime; this stub has only these two modes, with OneWay as the
    /// default, as in Silverlight.
    /// </summary>
    public enum BindingMode { OneWay, TwoWay }

    public class Binding
    {
        public BindingMode Mode { get; set; }
        public object Source { get; set; }
        public PropertyPath Path { get; set; }
    }

    internal class BindingExpression
    {
        readonly FrameworkElement target;
        readonly Binding binding;
        readonly List<Action> unwatch = new List<Action>();
        object leaf;
        PropertyInfo leafProperty;
        bool updating;

        public BindingExpression(FrameworkElement target, PropertyInfo property, Binding binding)
        {
            this.target = target;
            this.binding = binding;
            Property = property;
        }

        public PropertyInfo Property { get; private set; }

        public void Update()
        {
            unwatch.ForEach(u => u());
            unwatch.Clear();
            object value = binding.Source ?? target.DataContext;
            leaf = null;
            var path = binding.Path == null ? "" : binding.Path.Path;
            foreach (var step in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null)
                    break;
                var notifying = value as INotifyPropertyChanged;
                if (notifying != null)
                {
                    PropertyChangedEventHandler changed = (sender, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == step)
                            Update();
                    };
                    notifying.PropertyChanged += changed;
                    unwatch.Add(() => notifying.PropertyChanged -= changed);
                }
                leaf = value;
                leafProperty = value.GetType().GetProperty(step);
                value = leafProperty == null ? null : leafProperty.GetValue(value);
            }
            if (value != null && !Property.PropertyType.IsInstanceOfType(value))
                value = Property.PropertyType == typeof(string) ? value.ToString() : Convert.ChangeType(value, Property.PropertyType);
            if (value == null && Property.PropertyType.IsValueType)
                value = Activator.CreateInstance(Property.PropertyType);
            updating = true;
            Property.SetValue(target, value);
            updating = false;
        }

        public void WriteBack()
        {
            if (!updating && binding.Mode == BindingMode.TwoWay && leaf != null && leafProperty != null)
                leafProperty.SetValue(leaf, Property.GetValue(target));
        }
    }
}
