/*
 * Wraps one calendar folder as a checkable item for the wizard. It raises PropertyChanged only
 * when the check state or the folder really changes. The property names passed to the event come
 * from ResourceStrings lookups.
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
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                OnPropertyChanged(ResourceStrings.GetString(19088));
            }
        }

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get => _outlookCalendarFolder;
            set
            {
                // Comparison is by reference, so a different but equal folder object still
                // replaces the old one and notifies.
                if (ReferenceEquals(_outlookCalendarFolder, value))
                    return;
                _outlookCalendarFolder = value;
                OnPropertyChanged(ResourceStrings.GetString(18693));
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starting with an empty delegate lets OnPropertyChanged invoke the event without a null
        /// check, even with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
