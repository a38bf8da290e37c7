/*
 * Backs an ad-browsing page with two bound properties: a connectivity status image name and a list
 * of Person items that starts empty. The constructor reads the current connection state once. It
 * then puts its own handler into the static slot in GetConnectivityVM, so later connectivity
 * changes update Conn and show a toast. That slot holds one handler for the whole app, so
 * constructing this view-model takes connectivity updates away from any view-model built earlier.
 */
using Xamarin.Essentials;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Plugin.Connectivity.Abstractions;
using CalraRen.DependencyServices;
using Plugin.Connectivity;

namespace CalraRen
{
    public class AdBrowsingVM : INotifyPropertyChanged
    {
        private string _conn;
        /// <summary>
        /// The setter raises PropertyChanged every time, even when the same image name is assigned
        /// again.
        /// </summary>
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

        private ObservableCollection<Person> _adsListView;
        /// <summary>
        /// Replacing the whole collection notifies bindings through this property; adding or
        /// removing items is reported by the collection's own change event instead.
        /// </summary>
        public ObservableCollection<Person> adsListView
        {
            get
            {
                return _adsListView;
            }
            set
            {
                _adsListView = value;
                OnPropertyChanged("adsListView");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public AdBrowsingVM()
        {
            // The initial read must come before subscribing so Conn has a value even if no
            // connectivity change ever fires.
            CheckWifiOnStart();
            CheckWifiContinuously();
            adsListView = new ObservableCollection<Person>();
        }

        public void CheckWifiOnStart()
        {
            // Conn holds the status image's name, here and on each change.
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
            // The lambda captures this instance, so the static field keeps it reachable and keeps
            // updating its Conn until another view-model replaces the handler.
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
