/*
 * Wraps one Outlook calendar folder together with a checked flag for the wizard's list. Each
 * property raises PropertyChanged only when its value actually changes, so bound views track the
 * selection.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        private OutlookCalendarFolder _outlookCalendarFolder;

        public bool IsChecked
        {
            get
            {
                return this._isChecked;
            }
            set
            {
                // Setting the same value raises no notification.
                if (this._isChecked != value)
                {
                    this._isChecked = value;
                    this.OnPropertyChanged("IsChecked");
                }
            }
        }

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get
            {
                return this._outlookCalendarFolder;
            }
            set
            {
                if (this._outlookCalendarFolder != value)
                {
                    this._outlookCalendarFolder = value;
                    this.OnPropertyChanged("OutlookCalendarFolder");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local means a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
