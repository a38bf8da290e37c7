/*
 * Provides only the connectivity status for a page, and owns the static handler slot that every
 * connectivity-aware view-model in the app shares. Construction sets Conn from the current state.
 * It then swaps its own handler into that slot, detaching the previous one from the plugin's
 * ConnectivityChanged event.
 */
using Xamarin.Essentials;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using CalraRen.DependencyServices;

namespace CalraRen
{
    public class GetConnectivityVM : INotifyPropertyChanged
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
                // Notifies with a fixed name, which must match the binding path used for the
                // status image.
                OnPropertyChanged("Conn");
            }
        }

        /// <summary>
        /// Shared by all instances and by the other view-models: whichever constructor ran last
        /// decides which object's Conn receives updates, and earlier instances keep their last
        /// value.
        /// </summary>
        internal static System.EventHandler<ConnectivityChangedEventArgs> connectivityChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public GetConnectivityVM()
        {
            CheckWifiOnStart();
            CheckWifiContinuously();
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
            // The old delegate was detached just above, before this overwrite; if the order were
            // reversed, the old delegate could no longer be found to unsubscribe and would keep
            // firing its own toasts.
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
