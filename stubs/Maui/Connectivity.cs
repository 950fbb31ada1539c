// Stand-in for Microsoft.Maui.Networking from .NET MAUI Essentials: only the members CyvaTra
// calls. It reports this machine's network state and raises ConnectivityChanged when it changes.
using System.Net.NetworkInformation;

namespace Microsoft.Maui.Networking;

public enum NetworkAccess
{
    None,
    Internet
}

public class ConnectivityChangedEventArgs : EventArgs
{
    public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

    public NetworkAccess NetworkAccess { get; }
}

public interface IConnectivity
{
    NetworkAccess NetworkAccess { get; }

    event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
}

public static class Connectivity
{
    public static IConnectivity Current { get; } = new MachineConnectivity();

    private sealed class MachineConnectivity : IConnectivity
    {
        public MachineConnectivity()
        {
            NetworkChange.NetworkAvailabilityChanged += (_, _) =>
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess));
        }

        /// <summary>
        /// Any network interface other than loopback that is up counts as Internet.
        /// </summary>
        public NetworkAccess NetworkAccess =>
            NetworkInterface.GetIsNetworkAvailable() ? NetworkAccess.Internet : NetworkAccess.None;

        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;
    }
}
