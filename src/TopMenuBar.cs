using System;
using System.Windows.Forms;
using PaintDotNet.Lan;

namespace PaintDotNet
{
    /// <summary>
    /// The main window's menu. MainForm handles 新建, 乐画空间 and 上传作品; the menu itself
    /// opens the LAN class groups (网络教学).
    /// </summary>
    public class TopMenuBar : MenuStrip
    {
        internal ToolStripMenuItem newFileMenuItem;
        internal ToolStripMenuItem mySybetorSpaceMenuItem;
        internal ToolStripMenuItem uploadZuopinMenuItem;
        internal ToolStripMenuItem sybetorLANGroupsMenuItem;

        private LANGroupMessager sybetorLANGroupsForm = null;

        public TopMenuBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called by LANGroupMessager when it closes: the next 网络教学 opens a new one.
        /// </summary>
        public void Reset_SybetorLANGroupsForm()
        {
            this.sybetorLANGroupsForm = null;
            this.sybetorLANGroupsMenuItem.Enabled = true;
        }

        private void sybetorLANGroupsMenuItem_Click(object sender, EventArgs e)
        {
            if (this.sybetorLANGroupsForm == null)
            {
                this.sybetorLANGroupsForm = new LANGroupMessager();
                this.sybetorLANGroupsForm.TopMenu = this;
                // Its handle before Load joins the group: under Mono the form's InvokeRequired stays
                // false while Load creates it, and a message heard then recurses on this.Invoke.
                IntPtr handle = this.sybetorLANGroupsForm.Handle;
            }
            this.sybetorLANGroupsForm.Show();
            this.sybetorLANGroupsForm.Activate();
        }

        private void InitializeComponent()
        {
            this.newFileMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mySybetorSpaceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uploadZuopinMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.sybetorLANGroupsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SuspendLayout();
            // 
            // newFileMenuItem
            // 
            this.newFileMenuItem.Name = "newFileMenuItem";
            this.newFileMenuItem.Text = "新建";
            // 
            // mySybetorSpaceMenuItem
            // 
            this.mySybetorSpaceMenuItem.Name = "mySybetorSpaceMenuItem";
            this.mySybetorSpaceMenuItem.Text = "乐画空间";
            // 
            // uploadZuopinMenuItem
            // 
            this.uploadZuopinMenuItem.Name = "uploadZuopinMenuItem";
            this.uploadZuopinMenuItem.Text = "上传作品";
            // 
            // sybetorLANGroupsMenuItem
            // 
            this.sybetorLANGroupsMenuItem.Name = "sybetorLANGroupsMenuItem";
            this.sybetorLANGroupsMenuItem.Text = "网络教学";
            this.sybetorLANGroupsMenuItem.Click += new System.EventHandler(this.sybetorLANGroupsMenuItem_Click);
            // 
            // TopMenuBar
            // 
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newFileMenuItem,
            this.mySybetorSpaceMenuItem,
            this.uploadZuopinMenuItem,
            this.sybetorLANGroupsMenuItem});
            this.Name = "TopMenuBar";
            this.ResumeLayout(false);
        }
    }
}
