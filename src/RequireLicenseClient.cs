/*
 * Collects a license server host and port in a dialog, keeps them in server.ini in the startup
 * folder, and tries to get a license through NTNetAPI by connecting, finding a device and logging
 * in. InitializeComponent reads the saved values to fill the text boxes, using port 8125 when none
 * is stored. regBt_Click checks the input and calls registe, which saves the values before
 * connecting and turns each failed step into a result code that is shown as a message. The static
 * requireLiSucceed flag passes the outcome to other code, and disconnect closes the NTNet
 * connection.
 */
#region using

using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PaintDotNet;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

#endregion

namespace PaintDotNet
{
    public class RequireLicenseClient : Form
    {
        /// <summary>
        /// Shared by all instances; set true only when registe gets through login, and set false on
        /// every failure path and on Cancel.
        /// </summary>
        public static bool requireLiSucceed;
        #region ini procdures

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section,
                                                             string key,string val,string filePath);
        [DllImport("kernel32")]
        public static extern int GetPrivateProfileString(string section,
                                                         string key,string def,
                                                         StringBuilder retVal,int size,string filePath);
        #endregion
        private IContainer components;
        
        private Button regBt;
        private Button cancelBt;
        private Label promptLb;
        private Label ipLb;
        private TextBox ipTxt;
        private TextBox portTxt;
        private Label portLb;
        public RequireLicenseClient()
        {
            InitializeComponent();
        }

        public static void disconnect()
        {
            NTNetAPI.NTNetDisConnect();
        }

        /// <summary>
        /// Writes both values under the ServerInfo section of server.ini in the startup folder, the
        /// same file and keys that InitializeComponent reads back.
        /// </summary>
        public void recordServerInfo(string host,string port)
        {
            WritePrivateProfileString("ServerInfo","serverIP",host,Application.StartupPath+"//server.ini");
            WritePrivateProfileString("ServerInfo","serverPort",port,Application.StartupPath+"//server.ini");
        }

        private void regBt_Click(object sender, EventArgs e)
        {
            if (ipTxt.Text.Length == 0 || portTxt.Text.Length == 0)
            {
                MessageBox.Show("请输入授权服务器IP地址和端口号！");
                return;
            }
            // Accepts only digit strings with at least one non-zero digit, so 0 and 000 are
            // rejected while 0080 passes and becomes 80.
            if (!Regex.IsMatch(portTxt.Text, @"^[0-9]*[1-9][0-9]*$"))
            {
                MessageBox.Show("请输入合法的端口号！");
                return;
            }
            string serverHost = ipTxt.Text;
            int serverPort = Convert.ToInt32(portTxt.Text);
            int conRet = registe(serverHost, serverPort);
            if(conRet==0)
            { 
                // Success hides the form rather than closing it; callers read the outcome from
                // requireLiSucceed.
                this.Hide();
                return;
            }

            if (conRet == 1)
            {
                MessageBox.Show("注册失败！未发现合法的授权U盾");
            }
            if(conRet==2)
            {
                MessageBox.Show("注册失败！未发现合法的授权U盾！");
            }
            if (conRet == 3)
            {
                MessageBox.Show("注册失败！超过授权数上限！");
            }
            if (conRet==4)
            {
                MessageBox.Show("注册失败！连接授权服务器失败! 可能的原因:\n1) IP地址或端口号错误；\n2) 网络异常；\n3) 授权服务器程序未启动；");
            }
        }
        /// <summary>
        /// Returns 0 on success, 1 when login fails, 2 when the device is not found, 3 when connect
        /// returns 12, and 4 for any other connect failure. The server info is saved before
        /// connecting, so a failed attempt still updates server.ini. Codes 1 and 2 disconnect
        /// because the connection was opened; codes 3 and 4 do not.
        /// </summary>
        public int registe(string host, int port)
        {
            recordServerInfo(host, Convert.ToString(port));
            int retVal = 0;
            string deviceName = "Sybetor";

            retVal = NTNetAPI.NTNetConnect(host, port);
            if (retVal == 0)
            {
                retVal = NTNetAPI.NTNetFind(deviceName);
                if (retVal == 0)
                {
                    retVal = NTNetAPI.NTNetLogin("NTNET_LOGIN_PASSWORD");
                    if (retVal == 0)
                    {
                        requireLiSucceed = true;
                        return 0; 
                    }
                    else
                    {
                        requireLiSucceed = false;
                        NTNetAPI.NTNetDisConnect();
                        return 1; 
                    }
                }
                else
                {
                    requireLiSucceed = false;
                    NTNetAPI.NTNetDisConnect();
                    return 2; 
                }
                
            }
            else
            {
                if (retVal == 12)
                {
                    requireLiSucceed = false;
                    return 3; 
                }
                else
                {
                    requireLiSucceed = false;
                    return 4; }
            }
        }
        public void setRegInfo(string ip,string port)
        {
            ipTxt.Text = ip;
            portTxt.Text = port;
        }
        /// <summary>
        /// Only clears the flag; the button's DialogResult is set to Cancel in InitializeComponent.
        /// </summary>
        private void cancelBt_Click(object sender, EventArgs e)
        {
            requireLiSucceed = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// First reads the saved host and port from server.ini into 40- and 20-character buffers.
        /// An empty result leaves the IP box blank and puts 8125 in the port box.
        /// </summary>
        private void InitializeComponent()
        {
            StringBuilder ipStr = new StringBuilder(40);
            StringBuilder portStr = new StringBuilder(20);
            GetPrivateProfileString("ServerInfo", "serverIP", "", ipStr, 40, Application.StartupPath + "//server.ini");
            GetPrivateProfileString("ServerInfo", "serverPort", "", portStr, 20, Application.StartupPath + "//server.ini");
            this.regBt = new System.Windows.Forms.Button();
            this.cancelBt = new System.Windows.Forms.Button();
            this.promptLb = new System.Windows.Forms.Label();
            this.ipLb = new System.Windows.Forms.Label();
            this.ipTxt = new System.Windows.Forms.TextBox();
            this.portTxt = new System.Windows.Forms.TextBox();
            this.portLb = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // regBt
            // 
            this.regBt.Location = new System.Drawing.Point(95, 199);
            this.regBt.Name = "regBt";
            this.regBt.Size = new System.Drawing.Size(75, 23);
            this.regBt.TabIndex = 0;
            this.regBt.Text = PdnResources.GetString("RequireLicenseClient.Register");
            this.regBt.UseVisualStyleBackColor = true;
            this.regBt.Click += new System.EventHandler(this.regBt_Click);
            // 
            // cancelBt
            // 
            this.cancelBt.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBt.Location = new System.Drawing.Point(264, 198);
            this.cancelBt.Name = "cancelBt";
            this.cancelBt.Size = new System.Drawing.Size(75, 23);
            this.cancelBt.TabIndex = 1;
            this.cancelBt.Text = PdnResources.GetString("RequireLicenseClient.Cancel");
            this.cancelBt.UseVisualStyleBackColor = true;
            this.cancelBt.Click += new System.EventHandler(this.cancelBt_Click);
            // 
            // promptLb
            // 
            this.promptLb.AutoSize = true;
            this.promptLb.Location = new System.Drawing.Point(57, 43);
            this.promptLb.Name = "promptLb";
            this.promptLb.Size = new System.Drawing.Size(143, 12);
            this.promptLb.TabIndex = 2;
            this.promptLb.Text = PdnResources.GetString("RequireLicenseClient.Prompt");
            // 
            // ipLb
            // 
            this.ipLb.AutoSize = true;
            this.ipLb.Location = new System.Drawing.Point(82, 84);
            this.ipLb.Name = "ipLb";
            this.ipLb.Size = new System.Drawing.Size(41, 12);
            this.ipLb.TabIndex = 3;
            this.ipLb.Text = PdnResources.GetString("RequireLicenseClient.IPAddress");
            // 
            // ipTxt
            // 
            this.ipTxt.Location = new System.Drawing.Point(148, 81);
            this.ipTxt.Name = "ipTxt";
            this.ipTxt.Size = new System.Drawing.Size(176, 21);
            this.ipTxt.TabIndex = 4;
            if (!ipStr.ToString().Equals(""))
            {
                ipTxt.Text = ipStr.ToString();
            }
            // 
            // portTxt
            // 
            this.portTxt.Location = new System.Drawing.Point(148, 125);
            this.portTxt.Name = "portTxt";
            this.portTxt.Size = new System.Drawing.Size(176, 21);
            this.portTxt.TabIndex = 6;
            if (!portStr.ToString().Equals(""))
            {
                portTxt.Text = portStr.ToString();
            }
            else
            {
                portTxt.Text = "8125";
            }
            // 
            // portLb
            // 
            this.portLb.AutoSize = true;
            this.portLb.Location = new System.Drawing.Point(82, 128);
            this.portLb.Name = "portLb";
            this.portLb.Size = new System.Drawing.Size(41, 12);
            this.portLb.TabIndex = 5;
            this.portLb.Text = PdnResources.GetString("RequireLicenseClient.Port");
            // 
            // RequireLicenseClient
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(433, 262);
            this.Controls.Add(this.portTxt);
            this.Controls.Add(this.portLb);
            this.Controls.Add(this.ipTxt);
            this.Controls.Add(this.ipLb);
            this.Controls.Add(this.promptLb);
            this.Controls.Add(this.cancelBt);
            this.Controls.Add(this.regBt);
            this.Name = "RequireLicenseClient";
            this.Text = PdnResources.GetString("RequireLicenseClient.Title");
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.ResumeLayout(false);
            this.PerformLayout();

        }

    }
}
