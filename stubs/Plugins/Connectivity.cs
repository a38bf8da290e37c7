// Stand-in for Plugin.Connectivity: online or offline as the phone stand-in sets it, with the change event raised.
using System;
using System.Collections.Generic;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }

        IEnumerable<ulong> Bandwidths { get; }

        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly ConnectivityImplementation implementation = new ConnectivityImplementation();

        public static IConnectivity Current => implementation;

        public static void SetConnected(bool isConnected)
        {
            implementation.SetConnected(isConnected);
        }
    }

    sealed class ConnectivityImplementation : IConnectivity
    {
        /// <summary>
        /// Starts connected and changes only through SetConnected, unlike the plugin, which reads
        /// the device's network state.
        /// </summary>
        public bool IsConnected { get; private set; } = true;

        public IEnumerable<ulong> Bandwidths => IsConnected ? new ulong[] { 100000000 } : new ulong[0];

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public void SetConnected(bool isConnected)
        {
            if (IsConnected == isConnected)
            {
                return;
            }
            IsConnected = isConnected;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = isConnected });
        }
    }
}
