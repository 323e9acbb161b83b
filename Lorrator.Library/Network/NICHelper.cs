using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Lorrator.Library.Network
{
    /// <summary>
    /// One IPv4 address of a network adapter, with the subnet broadcast address worked out from
    /// the address and its mask.
    /// </summary>
    public class IPv4NIC
    {
        public string Name { get; set; }

        public IPAddress Address { get; set; }

        public IPAddress Mask { get; set; }

        public IPAddress BroadcastAddress
        {
            get
            {
                byte[] address = Address.GetAddressBytes();
                byte[] mask = Mask.GetAddressBytes();
                for (int i = 0; i < address.Length; i++)
                {
                    address[i] |= (byte)~mask[i];
                }
                return new IPAddress(address);
            }
        }
    }

    public static class NICHelper
    {
        /// <summary>
        /// The IPv4 addresses of every adapter that is up; the loopback adapter counts too, since
        /// Linux reports its state as Unknown.
        /// </summary>
        public static List<IPv4NIC> ActiveIPv4List
        {
            get
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses
                        .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                        .Select(a => new IPv4NIC() { Name = n.Name, Address = a.Address, Mask = a.IPv4Mask }))
                    .ToList();
            }
        }
    }
}
