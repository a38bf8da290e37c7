/*
 * Holds the messages of one inbox thread in an observable collection of InboxUserMessages that
 * starts empty, so a bound list reacts to additions and removals without extra code.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalraRen
{
    public class UserInboxMessageVM : INotifyPropertyChanged
    {

        private ObservableCollection<InboxUserMessages> _messagesList;
        public ObservableCollection<InboxUserMessages> messagesList
        {
            get
            {
                return _messagesList;
            }
            set
            {
                // Swapping in a new collection raises messagesList so bindings move to the new
                // instance.
                _messagesList = value;
                OnPropertyChanged("messagesList");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public UserInboxMessageVM()
        {
            messagesList = new ObservableCollection<InboxUserMessages>();
        }
    }
}
