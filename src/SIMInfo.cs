/*
 * Holds a set of SIM-related strings (MCC, MNC, IMSI, IMSI backup, SPN, PNN, GID1) that raise
 * PropertyChanged when they change. Every setter follows one rule: a null write is ignored and a
 * write equal to the stored value raises nothing. Setting the IMSI backup also drives the shared
 * App.ViewModel.ConfigRestoreEnabled flag, so restore is offered only while a backup is held.
 */
using System.ComponentModel;

namespace Regulatory
{
    public class SIMInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// All fields start as string.Empty and the setters refuse null, so readers can use these
        /// values without a null check.
        /// </summary>
        private string _configMvSimMCC = string.Empty;
        public string ConfigMvSimMCC
        {
            get
            {
                return _configMvSimMCC;
            }

            set
            {
                if (value != null && (_configMvSimMCC != value))
                {
                    _configMvSimMCC = value;
                    NotifyPropertyChanged("ConfigMvSimMCC");
                }
            }
        }

        private string _configMvSimMNC = string.Empty;
        public string ConfigMvSimMNC
        {
            get
            {
                return _configMvSimMNC;
            }

            set
            {
                if (value != null && (_configMvSimMNC != value))
                {
                    _configMvSimMNC = value;
                    NotifyPropertyChanged("ConfigMvSimMNC");
                }
            }
        }

        private string _configMvSimIMSI = string.Empty;
        public string ConfigMvSimIMSI
        {
            get
            {
                return _configMvSimIMSI;
            }

            set
            {
                if (value != null && (_configMvSimIMSI != value))
                {
                    _configMvSimIMSI = value;
                    NotifyPropertyChanged("ConfigMvSimIMSI");
                }
            }
        }

        private string _configMvSimImsiBackup = string.Empty;
        public string ConfigMvSimImsiBackup
        {
            get
            {
                return _configMvSimImsiBackup;
            }

            set
            {
                // Only a non-null value that differs from the stored one gets past this check, so
                // assigning null never clears a backup or changes the restore flag.
                if (value != null && (_configMvSimImsiBackup != value))
                {
                    _configMvSimImsiBackup = value;
                    NotifyPropertyChanged("ConfigMvSimImsiBackup");

                    // Restore is enabled exactly when a backup is stored. Example: changing "123"
                    // to string.Empty disables restore, and any non-empty value enables it. This
                    // writes to App.ViewModel, so that object must exist before this setter sees a
                    // changed value.
                    if (string.IsNullOrEmpty(_configMvSimImsiBackup))
                    {
                        App.ViewModel.ConfigRestoreEnabled = false;
                    }
                    else
                    {
                        App.ViewModel.ConfigRestoreEnabled = true;
                    }
                    // This is raised from this object after the view model has been updated, so
                    // listeners subscribed here are also told that the restore flag changed.
                    NotifyPropertyChanged("ConfigRestoreEnabled");
                }
            }
        }

        private string _configMvSimSPN = string.Empty;
        public string ConfigMvSimSPN
        {
            get
            {
                return _configMvSimSPN;
            }

            set
            {
                if (value != null && (_configMvSimSPN != value))
                {
                    _configMvSimSPN = value;
                    NotifyPropertyChanged("ConfigMvSimSPN");
                }
            }
        }

        private string _configMvSimPNN = string.Empty;
        public string ConfigMvSimPNN
        {
            get
            {
                return _configMvSimPNN;
            }

            set
            {
                if (value != null && (_configMvSimPNN != value))
                {
                    _configMvSimPNN = value;
                    NotifyPropertyChanged("ConfigMvSimPNN");
                }
            }
        }

        private string _configMvSimGID1 = string.Empty;
        public string ConfigMvSimGID1
        {
            get
            {
                return _configMvSimGID1;
            }

            set
            {
                if (value != null && (_configMvSimGID1 != value))
                {
                    _configMvSimGID1 = value;
                    NotifyPropertyChanged("ConfigMvSimGID1");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter calls this method. The delegate is read into a local once, so it cannot
        /// become null between the check and the call.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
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
