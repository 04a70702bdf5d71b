using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace PaintDotNet.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void RegisteringFailsWithoutAKeyAndKeepsTheServerAddress()
        {
            // Nothing listens on this port, so the connection is refused.
            int closedPort = TestSupport.FreePort();
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int openPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                using (RequireLicenseClient client = new RequireLicenseClient())
                {
                    Assert.Equal(4, client.registe("127.0.0.1", closedPort));
                    Assert.False(RequireLicenseClient.requireLiSucceed);
                    Assert.Equal(2, client.registe("127.0.0.1", openPort));
                    Assert.False(RequireLicenseClient.requireLiSucceed);
                }
            }
            finally
            {
                // Static, so it closes the shared connection before the listener stops.
                RequireLicenseClient.disconnect();
                listener.Stop();
            }

            using (RequireLicenseClient client = new RequireLicenseClient())
            {
                Assert.Equal("127.0.0.1", TestSupport.Field<TextBox>(client, "ipTxt").Text);
                // The port shown is openPort, from the second attempt: the last address tried is
                // kept even though it failed.
                Assert.Equal(openPort.ToString(), TestSupport.Field<TextBox>(client, "portTxt").Text);
            }
        }

        [Theory]
        [InlineData("", "8125", "请输入授权服务器IP地址和端口号！")]
        [InlineData("127.0.0.1", "0", "请输入合法的端口号！")]
        [InlineData("127.0.0.1", "+80", "请输入合法的端口号！")]
        public void RegisterRefusesAMissingOrInvalidPort(string ip, string port, string message)
        {
            using (RequireLicenseClient client = new RequireLicenseClient())
            using (ModalAnswers answers = new ModalAnswers(ModalAnswers.Press(DialogResult.OK)))
            {
                client.Show();
                client.setRegInfo(ip, port);
                TestSupport.Field<Button>(client, "regBt").PerformClick();
                // Exactly one message box is shown, with this text.
                Assert.Equal(new[] { message }, answers.Messages);
                Assert.False(RequireLicenseClient.requireLiSucceed);
            }
        }
    }
}
