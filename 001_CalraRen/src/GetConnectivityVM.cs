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
    /// <summary>
    /// View-model with only connection state, for screens that need Conn and nothing else.
    /// </summary>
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
                OnPropertyChanged("Conn");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The initial check runs before the handler is attached, so Conn is set even when the
        /// connection never changes.
        /// </summary>
        public GetConnectivityVM()
        {
            CheckWifiOnStart();
            CheckWifiContinuously();
        }

        public void CheckWifiOnStart()
        {
            // Conn starts as an image name and is replaced by a sentence on the first change.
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
            // This attaches to the shared connectivity instance, and the lambda holds this object.
            // Each call adds another handler.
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
