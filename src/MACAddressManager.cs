using System.Linq;
using System.Net.NetworkInformation;

namespace UltrasoundFlashcards
{
    /// <summary>
    /// Reads the address of this machine's network adapter.
    /// </summary>
    public class MACAddressManager
    {
        /// <summary>
        /// The physical address of the first working adapter that is not the loopback; empty when there
        /// is none.
        /// </summary>
        public string MACAddress
        {
            get
            {
                NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                    n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
                return adapter != null ? adapter.GetPhysicalAddress().ToString() : string.Empty;
            }
        }
    }
}
