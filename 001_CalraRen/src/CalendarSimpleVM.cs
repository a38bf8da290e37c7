/*
 * Gives a calendar page the same connectivity status image as the ad-browsing view-model, plus an
 * empty collection of Models.Person items, both with change notification. On construction Conn is
 * set from the current connection state. This instance then installs its own handler in the static
 * slot GetConnectivityVM.connectivityChanged, removing whichever handler was there. From then on
 * each connectivity change rewrites Conn and shows a toast, until another view-model is
 * constructed and takes the slot over.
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
using CalraRen.Models;

namespace CalraRen
{
    public class CalendarSimpleVM : INotifyPropertyChanged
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

        private ObservableCollection<Models.Person> _adsListView;
        /// <summary>
        /// Starts empty in the constructor; items added here appear in bound views through the
        /// collection's own change event, with no separate property notification.
        /// </summary>
        public ObservableCollection<Models.Person> adsListView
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

        /// <summary>
        /// CallerMemberName only fills the name when the argument is omitted; the setters here pass
        /// explicit strings, so renaming a property means updating its string too.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public CalendarSimpleVM()
        {
            CheckWifiOnStart();
            CheckWifiContinuously();
            // Assigned after the connectivity setup, so it is still null while those two calls
            // run; neither of them touches it.
            adsListView = new ObservableCollection<Models.Person>();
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
