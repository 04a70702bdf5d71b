/*
 * Runs a Windows Forms window that joins a LAN-wide multicast group, lists its members and chat
 * lines, and lets the local user create one smaller multicast group. Load starts the big group,
 * and every incoming datagram goes to BigGroupMessageHandler. That handler decodes UTF-8 text of
 * the form command:field:field, updates the user table, and changes controls only through
 * SetListBoxItem and SetListViewItem, which marshal onto the UI thread with Invoke. Creating a
 * group needs userMine, which is set from the first message whose sender is one of this host's
 * IPv4 addresses. Closing either disposes every group or only hides the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace PaintDotNet.Lan
{
    /// <summary>
    /// Summary description for LANGroupMessager...
    /// 
    /// 经典的多线程程序，
    /// Lan局域网分组通信(大群、小群，单播、组播)
    /// 
    /// </summary>
    public class LANGroupMessager : Form
    {
        #region Delegates...

        // 代理委托的执行跨线程访问UI对象(控件及菜单栏)
        delegate void SetListBoxItemCallback(ListBox listbox, string text, ListBoxOperation operation);
        /// <summary>
        /// Has the same signature as SetListViewItem so that method can call itself again on the UI
        /// thread through Invoke.
        /// </summary>
        delegate void SetListViewItemCallback(ListView listView, string text, ListViewOperation operation);

        #endregion...

        #region Private... Componments...

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.

        /// 初始化UI，布置窗口部件
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof(LANGroupMessager));
            this.pictureBox_Banner = new System.Windows.Forms.PictureBox();
            this.groupBox_SmallGroupsList = new System.Windows.Forms.GroupBox();
            this.button_JoinSmallGroup = new System.Windows.Forms.Button();
            this.button_CreateSmallGroup = new System.Windows.Forms.Button();
            this.listView_SmallGroups = new System.Windows.Forms.ListView();
            this.imageList_SmallGroupIcons = new System.Windows.Forms.ImageList(this.components);
            this.groupBox_MessageTexts = new System.Windows.Forms.GroupBox();
            this.textBox_ShortMessage = new System.Windows.Forms.TextBox();
            this.label_forTextInput = new System.Windows.Forms.Label();
            this.listBox_MessageTextLines = new System.Windows.Forms.ListBox();
            this.groupBox_MembersInGroup = new System.Windows.Forms.GroupBox();
            this.listView_GroupMembers = new System.Windows.Forms.ListView();
            this.imageList_GroupMembersIcons = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Banner)).BeginInit();
            this.groupBox_SmallGroupsList.SuspendLayout();
            this.groupBox_MessageTexts.SuspendLayout();
            this.groupBox_MembersInGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox_Banner
            // 
            this.pictureBox_Banner.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.pictureBox_Banner.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictureBox_Banner.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_Banner.Image")));
            this.pictureBox_Banner.Location = new System.Drawing.Point(0, 0);
            this.pictureBox_Banner.Name = "pictureBox_Banner";
            this.pictureBox_Banner.Size = new System.Drawing.Size(1008, 73);
            this.pictureBox_Banner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox_Banner.TabIndex = 0;
            this.pictureBox_Banner.TabStop = false;
            // 
            // groupBox_SmallGroupsList
            // 
            this.groupBox_SmallGroupsList.Controls.Add(this.button_JoinSmallGroup);
            this.groupBox_SmallGroupsList.Controls.Add(this.button_CreateSmallGroup);
            this.groupBox_SmallGroupsList.Controls.Add(this.listView_SmallGroups);
            this.groupBox_SmallGroupsList.Location = new System.Drawing.Point(13, 89);
            this.groupBox_SmallGroupsList.Name = "groupBox_SmallGroupsList";
            this.groupBox_SmallGroupsList.Size = new System.Drawing.Size(444, 259);
            this.groupBox_SmallGroupsList.TabIndex = 1;
            this.groupBox_SmallGroupsList.TabStop = false;
            this.groupBox_SmallGroupsList.Text = "绘画群组";
            // 
            // button_JoinSmallGroup
            // 
            this.button_JoinSmallGroup.Enabled = false;  // button is disable currently...
            this.button_JoinSmallGroup.Location = new System.Drawing.Point(96, 219);
            this.button_JoinSmallGroup.Name = "button_JoinSmallGroup";
            this.button_JoinSmallGroup.Size = new System.Drawing.Size(104, 29);
            this.button_JoinSmallGroup.TabIndex = 2;
            this.button_JoinSmallGroup.Text = "加入";
            this.button_JoinSmallGroup.UseVisualStyleBackColor = true;
            // 
            // button_CreateSmallGroup
            // 
            this.button_CreateSmallGroup.Location = new System.Drawing.Point(246, 219);
            this.button_CreateSmallGroup.Name = "button_CreateSmallGroup";
            this.button_CreateSmallGroup.Size = new System.Drawing.Size(104, 29);
            this.button_CreateSmallGroup.TabIndex = 1;
            this.button_CreateSmallGroup.Text = "新建...";
            this.button_CreateSmallGroup.UseVisualStyleBackColor = true;
            this.button_CreateSmallGroup.Click += new System.EventHandler(this.button_CreateSmallGroup_Click);
            // 
            // listView_SmallGroups
            // 
            this.listView_SmallGroups.LargeImageList = this.imageList_SmallGroupIcons;
            this.listView_SmallGroups.Location = new System.Drawing.Point(15, 20);
            this.listView_SmallGroups.Name = "listView_SmallGroups";
            this.listView_SmallGroups.Size = new System.Drawing.Size(414, 196);
            this.listView_SmallGroups.SmallImageList = this.imageList_SmallGroupIcons;
            this.listView_SmallGroups.TabIndex = 0;
            this.listView_SmallGroups.UseCompatibleStateImageBehavior = false;
            this.listView_SmallGroups.View = System.Windows.Forms.View.Tile;
            // 
            // imageList_SmallGroupIcons
            // 
            this.imageList_SmallGroupIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_SmallGroupIcons.ImageStream")));
            this.imageList_SmallGroupIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList_SmallGroupIcons.Images.SetKeyName(0, "sybetor.ico");
            // 
            // groupBox_MessageTexts
            // 
            this.groupBox_MessageTexts.Controls.Add(this.textBox_ShortMessage);
            this.groupBox_MessageTexts.Controls.Add(this.label_forTextInput);
            this.groupBox_MessageTexts.Controls.Add(this.listBox_MessageTextLines);
            this.groupBox_MessageTexts.Location = new System.Drawing.Point(510, 89);
            this.groupBox_MessageTexts.Name = "groupBox_MessageTexts";
            this.groupBox_MessageTexts.Size = new System.Drawing.Size(486, 259);
            this.groupBox_MessageTexts.TabIndex = 2;
            this.groupBox_MessageTexts.TabStop = false;
            this.groupBox_MessageTexts.Text = "群组动态";
            // 
            // textBox_ShortMessage
            // 
            this.textBox_ShortMessage.BackColor = System.Drawing.SystemColors.Window;
            this.textBox_ShortMessage.Location = new System.Drawing.Point(67, 227);
            this.textBox_ShortMessage.Name = "textBox_ShortMessage";
            this.textBox_ShortMessage.Size = new System.Drawing.Size(400, 21);
            this.textBox_ShortMessage.TabIndex = 3;
            this.textBox_ShortMessage.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxShortMessage_KeyPress);
            // 
            // label_forTextInput
            // 
            this.label_forTextInput.AutoSize = true;
            this.label_forTextInput.Location = new System.Drawing.Point(20, 230);
            this.label_forTextInput.Name = "label_forTextInput";
            this.label_forTextInput.Size = new System.Drawing.Size(41, 12);
            this.label_forTextInput.TabIndex = 3;
            this.label_forTextInput.Text = "发言：";
            // 
            // listBox_MessageTextLines
            // 
            this.listBox_MessageTextLines.BackColor = System.Drawing.SystemColors.Info;
            this.listBox_MessageTextLines.FormattingEnabled = true;
            this.listBox_MessageTextLines.ItemHeight = 12;
            this.listBox_MessageTextLines.Location = new System.Drawing.Point(22, 20);
            this.listBox_MessageTextLines.Name = "listBox_MessageTextLines";
            this.listBox_MessageTextLines.Size = new System.Drawing.Size(445, 196);
            this.listBox_MessageTextLines.TabIndex = 3;
            // 
            // groupBox_MembersInGroup
            // 
            this.groupBox_MembersInGroup.Controls.Add(this.listView_GroupMembers);
            this.groupBox_MembersInGroup.Location = new System.Drawing.Point(12, 354);
            this.groupBox_MembersInGroup.Name = "groupBox_MembersInGroup";
            this.groupBox_MembersInGroup.Size = new System.Drawing.Size(984, 352);
            this.groupBox_MembersInGroup.TabIndex = 0;
            this.groupBox_MembersInGroup.TabStop = false;
            this.groupBox_MembersInGroup.Text = "课程成员";
            // 
            // listView_GroupMembers
            // 
            this.listView_GroupMembers.BackColor = System.Drawing.SystemColors.Window;
            this.listView_GroupMembers.LargeImageList = this.imageList_GroupMembersIcons;
            this.listView_GroupMembers.Location = new System.Drawing.Point(16, 20);
            this.listView_GroupMembers.Name = "listView_GroupMembers";
            this.listView_GroupMembers.Size = new System.Drawing.Size(949, 311);
            this.listView_GroupMembers.SmallImageList = this.imageList_GroupMembersIcons;
            this.listView_GroupMembers.TabIndex = 0;
            this.listView_GroupMembers.UseCompatibleStateImageBehavior = false;
            this.listView_GroupMembers.SelectedIndexChanged += new System.EventHandler(this.listView_GroupMembers_SelectedIndexChanged);
            // 
            // imageList_GroupMembersIcons
            // 
            this.imageList_GroupMembersIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList_GroupMembersIcons.ImageStream")));
            this.imageList_GroupMembersIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList_GroupMembersIcons.Images.SetKeyName(0, "20140416动物鹦鹉_200px.png");
            // 
            // LANGroupMessager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 729);
            this.Controls.Add(this.groupBox_MembersInGroup);
            this.Controls.Add(this.groupBox_MessageTexts);
            this.Controls.Add(this.groupBox_SmallGroupsList);
            this.Controls.Add(this.pictureBox_Banner);
            this.Name = "LANGroupMessager";
            this.Text = "Sybetor LAN Groups";
            this.Load += new System.EventHandler(this.LANGroupMessager_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LANGroupMessager_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LANGroupMessager_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Banner)).EndInit();
            this.groupBox_SmallGroupsList.ResumeLayout(false);
            this.groupBox_MessageTexts.ResumeLayout(false);
            this.groupBox_MessageTexts.PerformLayout();
            this.groupBox_MembersInGroup.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #endregion...

        #region Private... variables...

        private PictureBox pictureBox_Banner;
        private GroupBox groupBox_SmallGroupsList;
        private GroupBox groupBox_MessageTexts;
        private ListBox listBox_MessageTextLines;
        private Label label_forTextInput;
        private TextBox textBox_ShortMessage;
        private GroupBox groupBox_MembersInGroup;
        private ListView listView_GroupMembers;
        private ImageList imageList_GroupMembersIcons;
        private ListView listView_SmallGroups;
        private Button button_JoinSmallGroup;
        private Button button_CreateSmallGroup;
        private ImageList imageList_SmallGroupIcons;

        #region ...
        
        /// <summary>
        /// Every instance joins this group; its GroupID and GroupPort are also the seeds for the
        /// address and port of each new small group.
        /// </summary>
        private AdminLANGroup bigGroup;

        /// <summary>
        /// Holds every small group this instance has started, both its own and those announced by
        /// others. It is checked so the same GroupID and port are not started twice, and it is
        /// disposed on close.
        /// </summary>
        private List<SpecialLANGroup> smallGroups;

        /// <summary>
        /// While this is non-null, the create button returns early, and every Join-Group is
        /// answered by announcing this group again.
        /// </summary>
        private SpecialLANGroup ownedGroup = null;

        private SpecialLANGroup joinedGroup = null;

        /// <summary>
        /// This instance's own entry in bigGroup's user table. It is assigned only while still
        /// null, so the first local-address sender is kept from then on;
        /// button_CreateSmallGroup_Click does nothing until it is set.
        /// </summary>
        private LANGroupUser userMine = null;

        /// <summary>
        /// Written on the UI thread while closing and read by the message handler; volatile makes
        /// the handler see the new value, so late datagrams are dropped instead of touching
        /// disposed groups.
        /// </summary>
        private volatile bool isClosingForm = false;

        /// <summary>
        /// Must be assigned through TopMenu before the form closes, because FormClosed calls into
        /// it directly.
        /// </summary>
        private TopMenuBar topMenu;

        #endregion...

        /// <summary>
        ///  DLL and UI callback and delegates.
        /// </summary>
        SetListBoxItemCallback listBoxCallback;
        SetListViewItemCallback listViewCallback;

        enum ListBoxOperation
        {
            AddItem,
            RemoveItem
        };

        enum ListViewOperation
        {
            AddItem,
            RemoveItem
        };

        #endregion...

        #region Public... Methods... Notifier...

        /// <summary>
        /// Notifier from TopMenuBar.cs...
        /// </summary>
        public TopMenuBar TopMenu
        {
            get
            {
                return this.topMenu;
            }

            set
            {
                this.topMenu = value;
            }
        }

        #endregion...

        #region Public... Construction...

        /// <summary>
        /// Construction...
        /// Make...
        /// </summary>
        public LANGroupMessager()
        {
            InitializeComponent();

            this.StartPosition = FormStartPosition.CenterScreen;

            // The group is only constructed here; Start is called in Load, once the window handle
            // exists that the handler's Invoke calls need.
            this.bigGroup = new AdminLANGroup(new GroupMessageHandler(BigGroupMessageHandler));

            this.smallGroups = new List<SpecialLANGroup>();

            // The cached delegates let the two setters re-enter themselves through Invoke without
            // building a new delegate on each call.
            this.listBoxCallback = new SetListBoxItemCallback(SetListBoxItem);
            this.listViewCallback = new SetListViewItemCallback(SetListViewItem);
        }

        #endregion...

        #region Private... Messages...

        private void LANGroupMessager_Load(object sender, EventArgs e)
        {
            // Load runs after InitializeComponent and handle creation, so messages handled from
            // here on can be marshalled to the controls.
            this.bigGroup.Start();
        }

        private void LANGroupMessager_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 三种处理方式：直接退出，取消退出，只是隐藏窗口，底部状态栏依然存在
            DialogResult TestQuit = MessageBox.Show("是否退出网络教学？", "确认退出大群",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            // Yes, and any result other than No or Cancel (through default), shuts the groups down
            // and lets the close go ahead. Cancel keeps the window open. No cancels the close but
            // hides the window, so the groups keep running and messages are still handled.
            switch (TestQuit)
            {
                case DialogResult.Yes:
                default:
                    // Set before the groups are disposed, so the handler ignores datagrams that
                    // arrive during or after disposal.
                    this.isClosingForm = true;

                    // Dispose the admin's big group...
                    this.bigGroup.Dispose();
                    // ownedGroup is disposed here as well, because CreateNewGroup put it in
                    // smallGroups.
                    foreach (SpecialLANGroup smallGroup in this.smallGroups)
                    {
                        smallGroup.Dispose();
                    }

                    break;
                case DialogResult.Cancel:
                    e.Cancel = true;
                    break;
                case DialogResult.No:
                    e.Cancel = true;
                    // The form is only hidden, so FormClosed does not run and the menu item is not
                    // reset.
                    this.Hide();
                    break;
            }
        }

        private void LANGroupMessager_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs only after the Yes/default branch has let the close proceed.
            this.topMenu.Reset_SybetorLANGroupsForm(); // 窗口 Close 的时候，也要菜单项 Enable...
        }

        #endregion...

        #region Private... Methods... Functions...

        /// <summary>
        /// Check whether the message sender is from the local net address...
        /// 可能传来的消息来自于本地网络地址，目标地址只有一个，而可能的发送源地址
        /// 却有, 127.0.0.1, localhost, LocalHost.HostName,LocalHost.ipAddress,可能
        /// 对应多个网络ip地址
        /// </summary>
        /// <param name="remoteEndAddress">IPAddress..., message remote sender'IPAddress...</param>
        /// <returns>true: local IPAddress...; false: remote IPAddress...</returns>
        private bool IsLocalIPAddress(IPAddress remoteEndAddress)
        {
            try
            {
                IPAddress localEndAddress;
                //获取本地的IP地址
                string hostName = Dns.GetHostName();
                IPHostEntry localHost = Dns.GetHostEntry(hostName);
                for (int i = localHost.AddressList.Length - 1; i >= 0; i--)
                {
                    localEndAddress = localHost.AddressList[i];
                    if ((localEndAddress.AddressFamily == AddressFamily.InterNetwork) && localEndAddress.Equals(remoteEndAddress))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// 进入群聊等待输入完整的发言内容，listbox选中...
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textBoxShortMessage_KeyPress(object sender, KeyPressEventArgs e)
        {
            // input a new line...
            if (e.KeyChar != '\r')
            {
                // Only the Enter key ('\r') sends; every other key is left to the text box.
                return;
            }

            // got a new line
            if (this.textBox_ShortMessage.Text.Trim().Length <= 0)
            {
                // Empty or whitespace-only input is not sent. Other input is sent untrimmed.
                return;
            }

            // if got a new line, multi cast short message...
            this.bigGroup.MulticastMessage("Text-Message:" + this.textBox_ShortMessage.Text);

            // The line is not added to the list box here; it only appears if it comes back through
            // BigGroupMessageHandler as a Text-Message.
            this.textBox_ShortMessage.Text = "";
        }

        #region Private... Methods... Functions... Listview and Listbox On-Cross-Threads...

        private void SetListBoxItem(ListBox listbox, string text, ListBoxOperation operation)
        {
            // Invoke the UI action in a thread...
            if (listbox.InvokeRequired)
            {
                // Invoke is synchronous, so the calling thread waits until the UI thread has
                // applied the same operation through this method.
                this.Invoke(this.listBoxCallback, new object[] { listbox, text, operation });
            }
            else
            {
                // 服务端显示加入的用户名，用户端接收并显示群用户列表...如果不是发送的群服务端而是群成员
                // 消息源端，事实上不关心此事，但是这里的逻辑是发送消息，并且显示在这里，我们通过消息网络
                // 地址判断发送源端，是否是自己，在收发消息处进行这个判断，这样逻辑比较简单，已经验证正
                // 确，DO NOT CHANGE...
                if (operation == ListBoxOperation.AddItem)
                {
                    listbox.Items.Add(text);
                    // Selecting the newest item scrolls it into view; clearing the selection
                    // straight after leaves no row highlighted.
                    listbox.SelectedIndex = listbox.Items.Count - 1; // 选中ListBox最后添加项
                    listbox.ClearSelected();
                }
                else if (operation == ListBoxOperation.RemoveItem)
                {
                    // Removes the first item equal to the text; nothing changes if there is none.
                    listbox.Items.Remove(text);
                }
            }
        }

        private void SetListViewItem(ListView listView, string text, ListViewOperation operation)
        {
            // Invoke the UI action in a thread...
            if (listView.InvokeRequired)
            {
                this.Invoke(this.listViewCallback, new object[] { listView, text, operation });
            }
            else
            {
                // 服务端显示加入的用户名，用户端接收并显示群用户列表...如果不是发送的群服务端而是群成员
                // 消息源端，事实上不关心此事，但是这里的逻辑是发送消息，并且显示在这里，我们通过消息网络
                // 地址判断发送源端，是否是自己，在收发消息处进行这个判断，这样逻辑比较简单，已经验证正
                // 确，DO NOT CHANGE...
                if (operation == ListViewOperation.AddItem)
                {
                    // Items are added with the text as both key and label, so searching by key
                    // keeps each name to one tile. Two Keep-Alives from one sender still give one
                    // tile.
                    ListViewItem[] items = listView.Items.Find(text, false);
                    if (items.Length < 1)
                    {
                        listView.Items.Add(text, text, 0);
                    }
                }
                else if (operation == ListViewOperation.RemoveItem)
                {
                    // Removes the item whose key equals the text; nothing is removed if there is
                    // no such key.
                    listView.Items.RemoveByKey(text);
                }
            }
        }

        #endregion...

        #endregion...

        #region Private... Methods... 2...

        /// <summary>
        /// Admin's big group, check violating users...
        /// </summary>
        private void CheckOfflineUsers()
        {
            // Runs only when a Keep-Alive arrives. It removes each user flagged IsOffline from
            // both the member view and the big group's table.
            LANGroupUser user;
            foreach (KeyValuePair<string, LANGroupUser> userKeyValue in bigGroup.Users)
            {
                user = userKeyValue.Value;

                // Check end user's last working time...
                if (user.IsOffline)
                {
                    // User
                    SetListViewItem(this.listView_GroupMembers, user.Name, ListViewOperation.RemoveItem);
                    this.bigGroup.RemoveUser(user);
                }
            }
        }

        #region Public... Methods... Link...

        private void BigGroupMessageHandler(byte[] bytes, IPEndPoint remoteEnd)
        {
            // Drops messages that arrive once closing has started or the form is disposed, before
            // any parsing or UI work.
            if (this.IsDisposed || this.isClosingForm)
            {
                return;
            }

            // The text is split on every ':', so messages[0] is the command. Any ':' inside the
            // payload also splits it, which is why Text-Message rebuilds its text from
            // messageText.
            string messageText = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            // 解析多种情况下任意字符值引起的splits字符串值
            string[] messages = messageText.Split(new Char[] { ':' });

            // The sender's display name comes from its endpoint and serves as the member tile's
            // key, so add and remove match by endpoint.
            string nameText = LANGroupUser.DefaultName(remoteEnd);
            LANGroupUser user = this.bigGroup.FindUser(remoteEnd);
            // 没有查询到网络端用户, Add it!
            if (user == null)
            {
                // Any sender becomes a user, whatever command it sent, including commands that are
                // then ignored.
                user = this.bigGroup.AddUser(remoteEnd);
            }

            // 刷新在线状态...
            user.LastAliveTime = DateTime.Now;
            // Every received message, not just Keep-Alive, refreshes the sender's liveness.
            user.IsOffline = false;

            // 判断消息是否只是来自于局域网，判断是否来自于本地网址，这种情况和发送源端地址相同...
            // 可能收到多个字符串，判断发送消息是来自于局域网消息，还是本地网络通信消息(自己通信)，如果是自己通信
            // 不予理睬...
            if (this.userMine == null && IsLocalIPAddress(remoteEnd.Address))
            {
                // 本地通信，永久赋存副本，主要为了分配群组，此处消息第一个将至始至终保留...
                this.userMine = user;
            }

            #region Member Manage...

            // The first field picks the action; unknown commands only leave the user table
            // updated.
            switch (messages[0])
            {
                // Multicast message to all subscribers...
                case "Join-Group":
                    #region Group view...
                    // Add this user...
                    this.SetListViewItem(this.listView_GroupMembers, nameText, ListViewOperation.AddItem);

                    nameText = "[" + nameText + "] 加入";
                    // Add it !
                    this.SetListBoxItem(this.listBox_MessageTextLines, nameText, ListBoxOperation.AddItem);

                    //大群服务群播发新建绘画群信息...
                    if (this.ownedGroup != null)
                    {
                        // Announcing the owned group again on each Join-Group lets newcomers learn
                        // of a group created before they joined.
                        this.BigGroupMulticastSmallGroupInfo(this.ownedGroup);
                    }
                    #endregion...
                    break;
                case "Quit-Group":
                    #region Group view...

                    // Add it...
                    this.SetListViewItem(this.listView_GroupMembers, nameText, ListViewOperation.RemoveItem);

                    nameText = "[" + nameText + "] 退出";
                    // Add it...
                    this.SetListBoxItem(this.listBox_MessageTextLines, nameText, ListBoxOperation.AddItem);
                    // Dispose this user...
                    this.bigGroup.RemoveUser(user);
                    #endregion...
                    // The sender's tile and user entry are removed, but its chat lines stay in the
                    // list box.
                    break;
                // Re-adds the tile in case an offline sweep removed it, then sweeps the whole
                // table for offline users.
                case "Keep-Alive":
                    // 更新下是否是接收到新消息并且更新用户状态...
                    this.SetListViewItem(this.listView_GroupMembers, nameText, ListViewOperation.AddItem);

                    // DateTime value...，标记用户上次在线时间
                    user.LastAliveTime = DateTime.Now;

                    // Check offlines users in backend,
                    // user the big group, check...
                    this.CheckOfflineUsers();
                    break;
                case "Text-Message":
                    // Fewer than two parts means there was no ':' after the command, so there is
                    // nothing to show.
                    if (messages.Length < 2)
                    {
                        break;
                    }

                    this.SetListViewItem(this.listView_GroupMembers, nameText, ListViewOperation.AddItem);

                    //Add it...
                    nameText = "[" + nameText + "] 发言: ";
                    // Skips the command and its colon. Example: "Text-Message:a:b" gives messages
                    // ["Text-Message","a","b"]; Substring(12 + 1) returns "a:b" in full.
                    nameText += messageText.Substring(messages[0].Length + 1);
                    this.SetListBoxItem(this.listBox_MessageTextLines, nameText, ListBoxOperation.AddItem);
                    break;

                #region On-Group-Operations...

                case "Add-SmallGroup":
                    #region Notification...

                    int smallGroupPort;
                    // Expects "Add-SmallGroup:name:id:port", as built by
                    // BigGroupMulticastSmallGroupInfo. At least four parts are needed, and the
                    // port must parse and lie within IPEndPoint.MinPort to MaxPort, or the message
                    // is ignored.
                    if (messages.Length < 4
                        || !Int32.TryParse(messages[3], out smallGroupPort)
                        || smallGroupPort < IPEndPoint.MinPort
                        || smallGroupPort > IPEndPoint.MaxPort)
                    {
                        break;
                    }

                    // 管理端收到客户加入群组的群组信息，包括 textName...GroupID, and GroupPort...
                    // 大群服务端与大群用户机收到创建新群的消息, add small group...
                    this.SetListViewItem(this.listView_SmallGroups, messages[1], ListViewOperation.AddItem);

                    // 此处user是可能创建组的成员，而此处是 UI 的管理员端...
                    // 创建群的时候已经激活了用户群，此处不需要激活群，只是群端需要激活，防止
                    // 群管理员自己创建群后，相应建群响应出错...
                    if (user != this.userMine && !this.smallGroups.Exists(
                        group => group.GroupID == messages[2] && group.GroupPort == smallGroupPort))
                    {
                        // The sender's own announcement is skipped because CreateNewGroup already
                        // started that group locally. An ID and port pair already in smallGroups
                        // is not started again, so repeated announcements start nothing new.
                        try
                        {
                            this.CreateNewGroup(user, messages[1], messages[2], smallGroupPort);
                        }
                        catch (Exception)
                        {
                            // Not joined: not listed either.
                            this.SetListViewItem(this.listView_SmallGroups, messages[1], ListViewOperation.RemoveItem);
                            // When starting the group throws, its tile is taken away again and no
                            // chat line is written.
                            break;
                        }
                    }

                    // Written for each accepted announcement, so the owner's repeat after each
                    // Join-Group adds another line.
                    nameText = "[" + nameText + "] 建群: " + messages[1];
                    this.SetListBoxItem(this.listBox_MessageTextLines, nameText, ListBoxOperation.AddItem);
                    #endregion...
                    break;
                case "Remove-SmallGroup":
                    #region Notification...

                    // Needs at least the name field.
                    if (messages.Length < 2)
                    {
                        break;
                    }

                    // Only the tile and a chat line change here; smallGroups keeps its entries.
                    this.SetListViewItem(this.listView_SmallGroups, messages[1], ListViewOperation.RemoveItem);

                    nameText = "[" + nameText + "] 退群: " + messages[1];
                    this.SetListBoxItem(this.listBox_MessageTextLines, nameText, ListBoxOperation.AddItem);
                    #endregion...
                    break;

                #endregion...

                default:                   // Did not process;...
                    break;
            }
            #endregion...
        }
        #endregion..

        private void BigGroupMulticastSmallGroupInfo(SpecialLANGroup smallGroup)
        {
            if (smallGroup == null)
            {
                // A null group sends nothing.
                return;
            }

            // Builds the four-field Add-SmallGroup message that the Add-SmallGroup case parses;
            // the port is written in decimal.
            this.bigGroup.MulticastMessage("Add-SmallGroup" + ":" + smallGroup.Name + ":" + smallGroup.GroupID
                + ":" + smallGroup.GroupPort);
        }

        /// <summary>
        /// CallbackHandler...
        /// </summary>
        /// <param name="groupOwner"></param>
        /// <param name="groupName"></param>
        /// <param name="smallGroupMulticastID"></param>
        /// <param name="smallGroupPort"></param>
        /// <returns></returns>
        private SpecialLANGroup CreateNewGroup(LANGroupUser groupOwner, string groupName,
            string smallGroupMulticastID, int smallGroupPort)
        {
            // CallbackHandler...
            SpecialLANGroup aGroup = new SpecialLANGroup(new GroupMessageHandler(SmallGroupMessageHandler),
                smallGroupMulticastID, smallGroupPort);
            // Owner and name are set before Start, so they are already in place when the group
            // begins running.
            aGroup.Owner = groupOwner;
            aGroup.Name = groupName;

            // ActiveGroup...
            aGroup.Start();
            // The group is listed only after Start returns. If Start throws, the exception reaches
            // the caller and nothing is added.
            smallGroups.Add(aGroup);
            
            // Only the owner announces its new group; members that join an announced group don't...
            if (groupOwner == this.userMine)
            {
                // Only the local owner announces the group. Groups started from someone else's
                // announcement are not announced again from here.
                this.BigGroupMulticastSmallGroupInfo(aGroup);
            }

            return aGroup;
        }

        private void button_CreateSmallGroup_Click(object sender, EventArgs e)
        {
            // Each instance may own one small group at a time.
            if (this.ownedGroup != null)
            {
                return;
            }

            // Until a local message has set userMine there is no owner or local address to build
            // the group from, so the click is ignored.
            if (this.userMine == null)
            {
                return;
            }

            // 载入对话框...
            InputDialog inputDialog = new InputDialog(PdnResources.GetString("Form.PaintingGroup.Title.Text"),
                PdnResources.GetString("Form.PaintingGroup.Title.Text"));
            inputDialog.StartPosition = FormStartPosition.CenterParent;
            inputDialog.Size = new System.Drawing.Size(360, 180);
            DialogResult resultDialog = inputDialog.ShowDialog();

            if (resultDialog != DialogResult.OK)
            {
                return;
            }

            string groupText = inputDialog.textBox1.Text.Trim();
            // A blank name, after trimming, cancels silently.
            if (groupText.Length < 1)
            {
                return;
            }

            // 弹出窗口，确认此次新建群请求...
            resultDialog = MessageBox.Show(groupText, "确认新建此绘画群组", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (resultDialog != DialogResult.Yes)
            {
                return;
            }

            // Get the new small group...
            string multicastAddressID = SpecialLANGroup.SetNewGroupAddressID(
                this.bigGroup.GroupID, this.userMine.End.Address);

            // The port comes from the big group's port and the current small-group tile count plus
            // one; with two tiles shown, 3 is passed.
            int portNumber = SpecialLANGroup.SetNewGroupPortNumber(
                this.bigGroup.GroupPort, this.listView_SmallGroups.Items.Count + 1);

            // Create new group...
            try
            {
                // On failure ownedGroup stays null and the button stays enabled, so the user can
                // try again.
                this.ownedGroup = CreateNewGroup(this.userMine,
                    groupText, multicastAddressID, portNumber);
            }
            catch
            {
                // View error details
                MessageBox.Show(groupText, "建群 failed");

                return;
            }

            // Disabled only after a successful create, matching the ownedGroup guard above.
            this.button_CreateSmallGroup.Enabled = false;
        }

        private void SmallGroupMessageHandler(byte[] bytes, IPEndPoint remoteEnd)
        {
            string messageText = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            // 解析多种情况下任意字符值引起的splits字符串值
            string[] messages = messageText.Split(new Char[] { ':' });
        }

        #endregion...
    
        #region Not Active code...

        private void listView_GroupMembers_SelectedIndexChanged(object sender, EventArgs e)
        {
            
        }

        #endregion...
    }
}
