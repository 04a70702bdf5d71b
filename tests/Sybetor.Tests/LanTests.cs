using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using PaintDotNet.Lan;
using Xunit;

namespace PaintDotNet.Tests
{
    public class LanTests
    {
        /// <summary>
        /// A second loopback address, so the peer's messages are told apart from the messenger's
        /// own, which show as 127.0.0.1.
        /// </summary>
        private const string Peer = "127.0.0.2";

        private static bool Listed(LANGroupMessager form, string listView, string key)
        {
            return TestSupport.Field<ListView>(form, listView).Items.ContainsKey(key);
        }

        private static bool Shown(LANGroupMessager form, string line)
        {
            return TestSupport.Field<ListBox>(form, "listBox_MessageTextLines").Items.Contains(line);
        }

        /// <summary>
        /// Opens the messenger from the menu, as a user does, with a peer that sends to the big
        /// group from 127.0.0.2 on loopback only; afterwards closes it with 是.
        /// </summary>
        private static void WithMessenger(Action<LANGroupMessager, Action<string>> test)
        {
            using (MainForm mainForm = new MainForm())
            using (UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Parse(Peer), 0)))
            {
                // Multicast sent from the peer goes out on the loopback interface, where the
                // messenger listens.
                peer.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface,
                    IPAddress.Loopback.GetAddressBytes());
                IPEndPoint group = new IPEndPoint(IPAddress.Parse(AdminLANGroup.DefaultGroupID), AdminLANGroup.DefaultGroupPort);
                // The length is the UTF-8 byte count, not the character count: each Chinese
                // character takes three bytes.
                Action<string> send = text => peer.Send(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetByteCount(text), group);

                mainForm.Show();
                TopMenuBar menu = TestSupport.Field<TopMenuBar>(mainForm, "topMenuBar");
                TestSupport.Field<ToolStripMenuItem>(menu, "sybetorLANGroupsMenuItem").PerformClick();
                LANGroupMessager form = TestSupport.Field<LANGroupMessager>(menu, "sybetorLANGroupsForm");
                try
                {
                    // The messenger's own join line shows that it has joined the group; a message
                    // sent before then could go unheard.
                    TestSupport.PumpUntil(() => Shown(form, "[127.0.0.1] 加入"));
                    test(form, send);
                }
                finally
                {
                    // Close is in a finally block so the form is closed even when the test fails.
                    using (new ModalAnswers(ModalAnswers.Press(DialogResult.Yes)))
                    {
                        form.Close();
                    }
                }
                // Closing disposes the form rather than hiding it.
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void APeersJoinTextAndQuitReachTheMessengerOpenedFromTheMenu()
        {
            WithMessenger((form, send) =>
            {
                send("Join-Group");
                // The peer is listed under its address as the key, and its join is also shown as a
                // line.
                TestSupport.PumpUntil(() => Listed(form, "listView_GroupMembers", Peer) && Shown(form, "[127.0.0.2] 加入"));
                // The messenger's own entry is listed too.
                Assert.True(Listed(form, "listView_GroupMembers", "127.0.0.1"));

                // The text itself holds a colon and is shown whole, so only the colon after the
                // message kind splits the message.
                send("Text-Message:你好:老师");
                TestSupport.PumpUntil(() => Shown(form, "[127.0.0.2] 发言: 你好:老师"));

                send("Quit-Group");
                TestSupport.PumpUntil(() => !Listed(form, "listView_GroupMembers", Peer) && Shown(form, "[127.0.0.2] 退出"));
                Assert.True(Listed(form, "listView_GroupMembers", "127.0.0.1"));
            });
        }

        [Fact]
        public void AMemberNotHeardForSeveralKeepAlivePeriodsIsDropped()
        {
            WithMessenger((form, send) =>
            {
                send("Join-Group");
                TestSupport.PumpUntil(() => Listed(form, "listView_GroupMembers", Peer));

                AdminLANGroup bigGroup = TestSupport.Field<AdminLANGroup>(form, "bigGroup");
                // Backdating the peer's last sign of life by a minute makes it look long silent;
                // the wait below allows up to three KeepAlivePeriod for it to be dropped.
                bigGroup.Users[Peer].LastAliveTime = DateTime.Now.AddMinutes(-1);
                TestSupport.PumpUntil(() => !Listed(form, "listView_GroupMembers", Peer), 3 * AdminLANGroup.KeepAlivePeriod);
                // Only the silent peer goes; the messenger's own entry stays.
                Assert.True(Listed(form, "listView_GroupMembers", "127.0.0.1"));
            });
        }

        [Fact]
        public void AnAddSmallGroupWithAMissingOrOutOfRangePortIsIgnored()
        {
            WithMessenger((form, send) =>
            {
                // The port is missing here, empty in the next message, and one past 65535 in the
                // third.
                send("Add-SmallGroup:甲:239.193.0.2");
                send("Add-SmallGroup:乙:239.193.0.2:");
                send("Add-SmallGroup:丙:239.193.0.2:65536");
                // A marker: once it is shown, the three messages sent before it from the same
                // socket have been handled, as the test takes them to be handled in order.
                send("Text-Message:done");
                TestSupport.PumpUntil(() => Shown(form, "[127.0.0.2] 发言: done"));

                // None of the three made a small group or a 建群 line.
                Assert.Empty(TestSupport.Field<ListView>(form, "listView_SmallGroups").Items);
                Assert.DoesNotContain(TestSupport.Field<ListBox>(form, "listBox_MessageTextLines").Items.Cast<string>(),
                    line => line.Contains("建群"));
            });
        }

        [Fact]
        public void AnAnnouncedSmallGroupIsJoinedAndLetGoWhenTheMessengerCloses()
        {
            // The port is the big group's port plus 7, as the last test shows
            // SetNewGroupPortNumber adds its second argument.
            int port = SpecialLANGroup.SetNewGroupPortNumber(AdminLANGroup.DefaultGroupPort, 7);
            WithMessenger((form, send) =>
            {
                send("Add-SmallGroup:丁:239.193.0.2:" + port);
                TestSupport.PumpUntil(() => Listed(form, "listView_SmallGroups", "丁") && Shown(form, "[127.0.0.2] 建群: 丁"));
                // The same announcement is sent a second time.
                send("Add-SmallGroup:丁:239.193.0.2:" + port);
                send("Text-Message:done");
                TestSupport.PumpUntil(() => Shown(form, "[127.0.0.2] 发言: done"));

                // Joined once, and announced only by its owner.
                Assert.Single(TestSupport.Field<List<SpecialLANGroup>>(form, "smallGroups"));
                // The messenger does not announce a group it only joined.
                Assert.False(Shown(form, "[127.0.0.1] 建群: 丁"));
            });
            // Starting a group on the same address and port succeeds only because the closed
            // messenger no longer holds them; the last test shows that a second Start while one is
            // held throws.
            using (SpecialLANGroup again = new SpecialLANGroup((bytes, end) => { }, "239.193.0.2", port))
            {
                again.Start();
            }
        }

        [Fact]
        public void ASmallGroupHasItsOwnAddressAndTheNextPortWhichASecondGroupCannotHold()
        {
            // An owner whose last octets are the big group's own.
            string groupID = SpecialLANGroup.SetNewGroupAddressID(AdminLANGroup.DefaultGroupID, IPAddress.Parse("10.77.0.88"));
            // The small group's address differs from the big group's, and differs between two
            // owners.
            Assert.NotEqual(AdminLANGroup.DefaultGroupID, groupID);
            Assert.NotEqual(groupID, SpecialLANGroup.SetNewGroupAddressID(AdminLANGroup.DefaultGroupID, IPAddress.Parse("10.77.0.2")));
            int port = SpecialLANGroup.SetNewGroupPortNumber(AdminLANGroup.DefaultGroupPort, 1);
            // SetNewGroupPortNumber gives base + n: DefaultGroupPort + 1 for n = 1, and
            // DefaultGroupPort + 2 for n = 2.
            Assert.Equal(AdminLANGroup.DefaultGroupPort + 1, port);
            Assert.Equal(port + 1, SpecialLANGroup.SetNewGroupPortNumber(AdminLANGroup.DefaultGroupPort, 2));

            using (SpecialLANGroup first = new SpecialLANGroup((bytes, end) => { }, groupID, port))
            {
                first.Start();
                // Making the second group succeeds, and it is Start that throws, while the first
                // still holds the address and port.
                Assert.Throws<SocketException>(() => new SpecialLANGroup((bytes, end) => { }, groupID, port).Start());
            }
        }
    }
}
