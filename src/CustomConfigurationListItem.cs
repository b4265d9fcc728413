/*
 * Holds one configuration row as a name, a value, a target value, a new target value and an on/off
 * flag, and raises PropertyChanged when any of them actually changes. Every string setter ignores
 * null and skips equal values, so the strings start and stay non-null. IsOn is the property that
 * ConfigurationListBox binds to each row's selection.
 */
using System.ComponentModel;

namespace Regulatory
{
    public class CustomConfigurationListItem : INotifyPropertyChanged
    {
        private string _configName = string.Empty;
        public string ConfigName
        {
            get
            {
                return _configName;
            }

            set
            {
                // Example: setting "A" twice raises one ConfigName event, and setting null
                // afterwards leaves "A" in place and raises nothing.
                if (value != null && (_configName != value))
                {
                    _configName = value;
                    NotifyPropertyChanged("ConfigName");
                }
            }
        }

        private string _configValue = string.Empty;
        public string ConfigValue
        {
            get
            {
                return _configValue;
            }

            set
            {
                if (value != null && (_configValue != value))
                {
                    _configValue = value;
                    NotifyPropertyChanged("ConfigValue");
                }
            }
        }

        private string _configTargetValue = string.Empty;
        public string ConfigTargetValue
        {
            get
            {
                return _configTargetValue;
            }

            set
            {
                if (value != null && (_configTargetValue != value))
                {
                    _configTargetValue = value;
                    NotifyPropertyChanged("ConfigTargetValue");
                }
            }
        }

        private string _configNewTargetValue = string.Empty;
        public string ConfigNewTargetValue
        {
            get
            {
                return _configNewTargetValue;
            }

            set
            {
                if (value != null && (_configNewTargetValue != value))
                {
                    _configNewTargetValue = value;
                    NotifyPropertyChanged("ConfigNewTargetValue");
                }
            }
        }

        private bool _isOn = false;
        public bool IsOn
        {
            get
            {
                return _isOn;
            }

            set
            {
                // Only a real toggle notifies, so when the two-way selection binding writes back
                // the same value, no event is raised.
                if (_isOn != value)
                {
                    _isOn = value;
                    NotifyPropertyChanged("IsOn");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed after the null check
            // cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler=this.PropertyChanged;
            {
                if (null != handler)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
