using System;
using System.Net;

namespace PaintDotNet.Lan
{
    /// <summary>
    /// A small painting group. It binds its port for itself alone, so a second group on a port
    /// that is already held on this machine fails to Start.
    /// </summary>
    public class SpecialLANGroup : LANGroup
    {
        public SpecialLANGroup(GroupMessageHandler messageHandler, string multicastAddress, int port)
            : base(messageHandler, multicastAddress, port, false)
        {
        }

        public LANGroupUser Owner { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The owner's group: the big group's first octet, its second octet plus one (so never the
        /// big group's address), then the owner's last two octets.
        /// </summary>
        public static string SetNewGroupAddressID(string bigGroupID, IPAddress owner)
        {
            string[] bigGroupOctets = bigGroupID.Split('.');
            byte[] ownerOctets = owner.GetAddressBytes();
            return bigGroupOctets[0] + "." + ((Int32.Parse(bigGroupOctets[1]) + 1) % 256) + "."
                + ownerOctets[2] + "." + ownerOctets[3];
        }

        /// <summary>
        /// The n-th small group's port follows the big group's.
        /// </summary>
        public static int SetNewGroupPortNumber(int bigGroupPort, int n)
        {
            return bigGroupPort + n;
        }
    }
}
