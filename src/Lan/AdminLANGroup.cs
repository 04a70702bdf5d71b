using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace PaintDotNet.Lan
{
    /// <summary>
    /// The big group that every member joins, on a fixed address and port shared by several
    /// instances on one machine. It announces Join-Group on Start, Keep-Alive every few seconds and
    /// Quit-Group on Dispose, and marks as offline the members not heard for a few of those periods.
    /// </summary>
    public class AdminLANGroup : LANGroup
    {
        public const string DefaultGroupID = "239.192.0.88";
        public const int DefaultGroupPort = 19088;
        public const int KeepAlivePeriod = 3000;
        public const int OfflinePeriods = 3;

        private Dictionary<string, LANGroupUser> users = new Dictionary<string, LANGroupUser>();
        private Timer keepAliveTimer = null;

        public AdminLANGroup(GroupMessageHandler messageHandler)
            : base(messageHandler, DefaultGroupID, DefaultGroupPort, true)
        {
        }

        /// <summary>
        /// A copy, so that a caller may remove users while it walks it.
        /// </summary>
        public Dictionary<string, LANGroupUser> Users
        {
            get
            {
                lock (this.users)
                {
                    return new Dictionary<string, LANGroupUser>(this.users);
                }
            }
        }

        public LANGroupUser FindUser(IPEndPoint remoteEnd)
        {
            LANGroupUser user;
            lock (this.users)
            {
                this.users.TryGetValue(LANGroupUser.DefaultName(remoteEnd), out user);
            }
            return user;
        }

        public LANGroupUser AddUser(IPEndPoint remoteEnd)
        {
            LANGroupUser user = new LANGroupUser(remoteEnd);
            lock (this.users)
            {
                this.users[user.Name] = user;
            }
            return user;
        }

        public void RemoveUser(LANGroupUser user)
        {
            lock (this.users)
            {
                this.users.Remove(user.Name);
            }
        }

        public override void Start()
        {
            base.Start();
            MulticastMessage("Join-Group");
            this.keepAliveTimer = new Timer(new TimerCallback(KeepAlive), null, KeepAlivePeriod, KeepAlivePeriod);
        }

        public override void Dispose()
        {
            lock (this)
            {
                if (this.groupClient == null)
                {
                    return;
                }
                this.keepAliveTimer.Dispose();
                MulticastMessage("Quit-Group");
                base.Dispose();
            }
        }

        private void KeepAlive(object state)
        {
            lock (this)
            {
                if (this.groupClient == null)
                {
                    return;
                }
                DateTime lastAliveLimit = DateTime.Now.AddMilliseconds(-KeepAlivePeriod * OfflinePeriods);
                foreach (LANGroupUser user in Users.Values)
                {
                    if (user.LastAliveTime < lastAliveLimit)
                    {
                        user.IsOffline = true;
                    }
                }
                MulticastMessage("Keep-Alive");
            }
        }
    }
}
