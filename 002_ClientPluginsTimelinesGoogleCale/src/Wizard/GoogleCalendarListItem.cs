/*
 * Holds one calendar's display data for a bindable list: a checked flag, an identifier, a summary,
 * a description and a background brush. Each property setter returns early when the new value
 * equals the stored one; otherwise it stores the value and raises PropertyChanged with the
 * property's name, so listeners such as bindings can refresh.
 */
using Google.Apis.Calendar.v3.Data;
using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public class GoogleCalendarListItem : INotifyPropertyChanged
    {
        bool _IsChecked;
        string _Id;
        string _Summary;
        SolidColorBrush _BackgroundColor;
        string _Description;

        public bool IsChecked
        {
            get => _IsChecked;
            set
            {
                // Skipping equal values means assigning the same checked state again does not
                // notify listeners a second time.
                if (_IsChecked == value)
                    return;

                _IsChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public string Id
        {
            get => _Id;
            set
            {
                if (_Id == value)
                    return;

                _Id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Summary
        {
            get => _Summary;
            set
            {
                if (_Summary == value)
                    return;

                _Summary = value;
                OnPropertyChanged("Summary");
            }
        }

        public SolidColorBrush BackgroundColor
        {
            get => _BackgroundColor;
            set
            {
                // Brushes are compared by reference here, so assigning a different brush with the
                // same colour still raises a change.
                if (_BackgroundColor == value)
                    return;

                _BackgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }
        public string Description
        {
            get => _Description;
            set
            {
                if (_Description == value)
                    return;

                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The empty initial handler keeps the event non-null when nobody has subscribed, so
        /// raising it does nothing rather than failing.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
