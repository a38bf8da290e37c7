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
    /// <summary>
    /// Calendar screen view-model. It has the same connection state and ads list as the ads
    /// browsing screen, using the Models.Person type.
    /// </summary>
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

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The order matters: the initial check fills Conn before any change event can overwrite
        /// it. The ads collection starts empty, not null, so bindings see a list at once.
        /// </summary>
        public CalendarSimpleVM()
        {
            CheckWifiOnStart();
            CheckWifiContinuously();
            adsListView = new ObservableCollection<Models.Person>();
        }

        public void CheckWifiOnStart()
        {
            // The initial value is an image name. After the first change event, Conn instead holds
            // the toast sentence.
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
            // This subscribes to the shared CrossConnectivity.Current, which keeps a reference to
            // this view-model. The text is both stored in Conn and shown as a platform toast.
            CrossConnectivity.Current.ConnectivityChanged += (sender, args) =>
            {
                if (args.IsConnected)
                {
                    Conn = "Awesome. Your internet connection was restored.";
                    DependencyService
                      .Get<IToast>()
                      .Show(Conn);
                }
                else
                {
                    Conn = "Something went wrong. Please check your internet connection.";
                    DependencyService
                      .Get<IToast>()
                      .Show(Conn);
                }

            };

        }
    }
}
