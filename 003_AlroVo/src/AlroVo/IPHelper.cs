using System;
using System.Net;

namespace AlroVo
{
    internal class IPHelper
    {
        /// <summary>
        /// Checks whether certain ip address and network address or broadcast address are equal
        /// </summary>
        /// <returns>
        /// <c>IPAddressvalidity.EqualsNetworkAddress</c> if the ip address is equal to the network address
        /// <c>IPAddressvalidity.EqualsBroadcastAddress</c> if the ip address is equal to the broadcast address
        /// <c>IPAddressvalidity.Okay</c> if the ip address is not equal to the network address and not equal to the broadcast address
        /// </returns>
        private static IPAddressValidity CheckNetworkAndBroadcastAddress(IPAddress ip, IPAddress subnet)
        { 
            IPAddressValidity validity = IPAddressValidity.Okay;

            IPAddress network;
            IPAddress broadcast;
            GetNetworkBroadcast(ip, subnet, out network, out broadcast);
            if(ip.Equals(network))
                validity = IPAddressValidity.EqualsNetworkAddress;
            else if (ip.Equals(broadcast))
                validity = IPAddressValidity.EqualsBroadcastAddress;

            return validity;
        }


        /// <summary>
        /// Checks the validity of certain ip address
        /// </summary>
        /// <returns>
        /// <c>IPAddressvalidity.InvalidIPAddress</c> if the ip address is invalid;
        /// <c>IPAddressvalidity.IsReservedAddress</c> if the ip address is a loopback address or an undefined address;
        /// <c>IPAddressvalidity.EqualsNetworkAddress</c> if the ip address is equal to the network address
        /// <c>IPAddressvalidity.EqualsBroadcastAddress</c> if the ip address is equal to the broadcast address
        /// otherwise
        /// <c>IPAddressValidity.Okay</c> is returned
        /// </returns>        
        public static IPAddressValidity CheckIpAddress(string ipAddressText, IPAddress subnetMask)
        {
            IPAddressValidity validity = IPAddressValidity.Okay;

            IPAddress ipAddress = null;

            // The new byte array holds only zeros, so it builds the all-zero IPv4 address.
            byte[] bytes = new byte[4];
            IPAddress undefined = new IPAddress(bytes);
            IPAddress broadcast = new IPAddress(new byte[] { 255, 255, 255, 255 });

            if (!IPAddress.TryParse(ipAddressText, out ipAddress))
                validity = IPAddressValidity.InvalidIPAddress;
            else if ((ipAddress.GetAddressBytes()[0] == 127) || ipAddress.Equals(undefined) || ipAddress.Equals(broadcast))
                validity = IPAddressValidity.IsReservedAddress;

            // ipAddress stays null when parsing fails, so the network check runs only for a
            // parsed, unreserved address.
            if ((ipAddress != null) && (subnetMask != null) && (validity == IPAddressValidity.Okay))
                validity = CheckNetworkAndBroadcastAddress(ipAddress, subnetMask);

            return validity;
        }



        /// <summary>
        /// Checks the validity of a certain subnet mask
        /// </summary>
        /// <returns>
        /// <c>SubnetMaskvalidity.InvalidIPAddress</c> if the subnet mask is invalid;
        /// <c>SubnetMaskvalidity.InvalidSubnetMask</c> if the bits of the subnet mask are not contiguous; 
        /// otherwise;
        /// <c>SubnetMaskValidity.Okay</c> is returned
        /// </returns> 
        public static SubnetMaskValidity CheckSubnetMask(string subnetMaskText, out IPAddress subnetmask)
        {
            SubnetMaskValidity validity = SubnetMaskValidity.Okay;

            if (!IPAddress.TryParse(subnetMaskText, out subnetmask))
                validity = SubnetMaskValidity.InvalidIPAddress;
            if (validity == SubnetMaskValidity.Okay)
            {
                // Assumes an IPv4 mask of four bytes, so an IPv6 text would index only its first
                // four bytes.
                UInt64 msk = 1;
                bool bitFound = false;
                UInt64 addr = subnetmask.GetAddressBytes()[3];
                addr += (UInt64)subnetmask.GetAddressBytes()[2] << 8;
                addr += (UInt64)subnetmask.GetAddressBytes()[1] << 16;
                addr += (UInt64)subnetmask.GetAddressBytes()[0] << 24;
                for (int i = 0; i < 32; i++)
                {
                    if ((addr & msk) != 0)
                        bitFound = true;
                    else if (bitFound)
                    {
                        subnetmask = null;
                        validity = SubnetMaskValidity.InvalidSubnetMask;
                        break;
                    }
                    msk = msk << 1;
                }
            }
            return validity;
        }




        /// <summary>
        /// Both addresses must have the same byte length, because subnet bytes are indexed with the
        /// ip length.
        /// </summary>
        public static void GetNetworkBroadcast(IPAddress ip, IPAddress subnet, out IPAddress network, out IPAddress broadcast)
        {
            byte[] ipbytes = ip.GetAddressBytes();
            byte[] subnetbytes = subnet.GetAddressBytes();
            //its not 4 for ipv6
            byte[] networkBytes = new byte[ipbytes.Length];
            byte[] broadcastBytes = new byte[ipbytes.Length];

            for (int i = 0; i < ipbytes.Length; i++)
            {
                broadcastBytes[i] = (byte)(ipbytes[i] | (subnetbytes[i] ^ 255));
                networkBytes[i] = (byte)(ipbytes[i] & subnetbytes[i]);
            }

            network = new IPAddress(networkBytes);
            broadcast = new IPAddress(broadcastBytes);
        }
    }
}
