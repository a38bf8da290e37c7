/*
 * Drives an inbox page with a connectivity status image, a mode flag, a trash-fetch flag and four
 * message collections. The constructor sets Conn from the current connection state and takes over
 * the shared connectivity handler in GetConnectivityVM. It then clears the trash-fetch flag, reads
 * the mode from Settings.UserInboxMode and creates all four collections empty. Each setter raises
 * PropertyChanged with its own name, so replacing a collection or flipping a flag updates bound
 * controls; the collections report item changes themselves.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using CalraRen.DependencyServices;
using CalraRen.Models;

namespace CalraRen
{
    public class UserInboxVM : INotifyPropertyChanged
    {
        private string _conn;
        public string Conn
        {
            get
            {
                return _conn;
            }
            set
            {
                _conn = value;
                OnPropertyChanged("Conn");
            }
        }

        private bool _IsInMyAds;
        /// <summary>
        /// Starts from the persisted Settings.UserInboxMode; assigning it here only sets the field
        /// and does not write back to Settings.
        /// </summary>
        public bool IsInMyAds
        {
            get
            {
                return _IsInMyAds;
            }
            set
            {
                _IsInMyAds = value;
                OnPropertyChanged("IsInMyAds");
            }
        }


        private ObservableCollection<InboxAdMessages> _msgList;
        public ObservableCollection<InboxAdMessages> msgList
        {
            get
            {
                return _msgList;
            }
            set
            {
                _msgList = value;
                OnPropertyChanged("msgList");
            }
        }


        private ObservableCollection<Models.InboxAdMessages> _messagesList;
        public ObservableCollection<Models.InboxAdMessages> messagesList
        {
            get
            {
                return _messagesList;
            }
            set
            {
                _messagesList = value;
                OnPropertyChanged("messagesList");
            }
        }

        private ObservableCollection<Models.InboxAdMessages> _trashList;
        public ObservableCollection<Models.InboxAdMessages> trashList
        {
            get
            {
                return _trashList;
            }
            set
            {
                _trashList = value;
                OnPropertyChanged("trashList");
            }
        }

        private ObservableCollection<Models.InboxAdMessages> _permaDeletedList;
        public ObservableCollection<Models.InboxAdMessages> permaDeletedList
        {
            get
            {
                return _permaDeletedList;
            }
            set
            {
                _permaDeletedList = value;
                OnPropertyChanged("permaDeletedList");
            }
        }

        private bool _IsFetchingTrash;
        /// <summary>
        /// Only the constructor assigns it within this class, setting it to false; any other change
        /// comes from outside.
        /// </summary>
        public bool IsFetchingTrash
        {
            get
            {
                return _IsFetchingTrash;
            }
            set
            {
                _IsFetchingTrash = value;
                OnPropertyChanged("IsFetchingTrash");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public UserInboxVM()
        {
            CheckWifiOnStart();
            CheckWifiContinuously();
            IsFetchingTrash = false;
            // Read once at construction; a later change to Settings.UserInboxMode is not picked up
            // unless IsInMyAds is set again.
            IsInMyAds = Settings.UserInboxMode;
            // All four collections are created here, so bindings never see null after
            // construction, although the connectivity setup above runs while they are still null.
            msgList = new ObservableCollection<InboxAdMessages>();
            trashList = new ObservableCollection<Models.InboxAdMessages>();
            messagesList = new ObservableCollection<Models.InboxAdMessages>();
            permaDeletedList = new ObservableCollection<Models.InboxAdMessages>();

        }

        public void CheckWifiOnStart()
        {
            // Picks the online or offline image from the connection state at this moment;
            // afterwards only the connectivity handler changes Conn.
            if (CrossConnectivity.Current.IsConnected)
            {
                Conn = "online.png";
            }
            else
            {
                Conn = "offline.png";
            }
            foreach (var band in CrossConnectivity.Current.Bandwidths)
            {
            }
        }

        public void CheckWifiContinuously()
        {
            // Only the newest view-model, of whichever page, stays subscribed, so each change gives
            // one toast. Conn keeps the status image's name; the sentence goes to a platform toast.
            CrossConnectivity.Current.ConnectivityChanged -= GetConnectivityVM.connectivityChanged;
            // The handler closes over this instance, so while it sits in the shared slot,
            // connectivity changes update this inbox's Conn and not that of any view-model built
            // earlier.
            GetConnectivityVM.connectivityChanged = (sender, args) =>
            {
                if (args.IsConnected)
                {
                    Conn = "online.png";
                    DependencyService
                      .Get<IToast>()
                      .Show("Awesome. Your internet connection was restored.");
                }
                else
                {
                    Conn = "offline.png";
                    DependencyService
                      .Get<IToast>()
                      .Show("Something went wrong. Please check your internet connection.");
                }

            };
            CrossConnectivity.Current.ConnectivityChanged += GetConnectivityVM.connectivityChanged;
        }
    }
}
