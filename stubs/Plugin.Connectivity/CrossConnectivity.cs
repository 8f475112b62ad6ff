// Stand-in for the Xam.Plugin.Connectivity package (not served by the registry): only the members
// the app calls. IsConnected reads the machine's own network state.
using System.Linq;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }

    public class Connectivity
    {
        /// <summary>True while any network interface of the machine is up (loopback included).</summary>
        public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus != OperationalStatus.Down);
    }
}
