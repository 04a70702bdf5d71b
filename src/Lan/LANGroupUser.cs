/*
 * Records one member by its endpoint, with a name and the time it was last heard.
 */
using System;
using System.Net;

namespace PaintDotNet.Lan
{
    /// <summary>
    /// A member heard in the big group, known by its address.
    /// </summary>
    public class LANGroupUser
    {
        private IPEndPoint end;
        private string name;

        public LANGroupUser(IPEndPoint end)
        {
            this.end = end;
            // The name is the address without the port, so instances on one machine share one name
            // and a single entry in a dictionary keyed by it.
            this.name = DefaultName(end);
            this.LastAliveTime = DateTime.Now;
        }

        public static string DefaultName(IPEndPoint remoteEnd)
        {
            return remoteEnd.Address.ToString();
        }

        public IPEndPoint End
        {
            get
            {
                return this.end;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        public DateTime LastAliveTime { get; set; }

        public bool IsOffline { get; set; }
    }
}
