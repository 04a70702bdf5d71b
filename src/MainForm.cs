/*
 * Builds the main window from a menu bar and a drawing area and handles three menu commands. New
 * asks for a paper choice, closes the current drawing with the user's consent and creates a white
 * drawing of the chosen size. The space command hides this window behind a single reused space
 * form. Upload saves the drawing as a PNG work file in a temporary location, writes its
 * description beside it, uploads both and records the work.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PaintDotNet.Actions;

namespace PaintDotNet
{
    /// <summary>
    /// The program's main window: the menu at the top, the drawing area below it.
    /// </summary>
    public class MainForm : Form
    {
        private TopMenuBar topMenuBar;
        private AppWorkspace appWorkspace;

        /// <summary>
        /// This is null until the space form is first shown and again after it closes; the upload
        /// handler treats null as not logged in.
        /// </summary>
        private MySybetorSpaceForm mySybetorSpaceForm = null;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called by MySybetorSpaceForm when it closes: the next 乐画空间 opens a new one.
        /// </summary>
        public void ResetMySybetorSpaceForm()
        {
            this.mySybetorSpaceForm = null;
        }

        private void ShowMySybetorSpaceForm()
        {
            if (this.mySybetorSpaceForm == null)
            {
                // The static fields are set before construction, so the new form can reach this
                // window and its workspace.
                MySybetorSpaceForm.sybetorAppMainForm = this;
                MySybetorSpaceForm.sybetorAppAppWorkspace = this.appWorkspace;
                this.mySybetorSpaceForm = new MySybetorSpaceForm();
            }
            this.mySybetorSpaceForm.Show();
            this.mySybetorSpaceForm.WindowState = FormWindowState.Maximized;
            this.Hide();
        }

        private static Size PaperSizeInPixels(double widthMillimeters, double heightMillimeters)
        {
            double dpi = Document.GetDefaultDpu(MeasurementUnit.Inch);
            // At 96 dots per inch, 210 by 297 millimeters gives 793.7 by 1122.5, which rounds to
            // 794 by 1123 pixels.
            return new Size((int)Math.Round(widthMillimeters / 25.4 * dpi), (int)Math.Round(heightMillimeters / 25.4 * dpi));
        }

        private void newFileMenuItem_Click(object sender, EventArgs e)
        {
            using (NewFileDialog2 newFileDialog = new NewFileDialog2())
            {
                if (newFileDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // This runs only after the dialog returns OK, so cancelling the dialog never
                // prompts. Once the drawing is closed, CreateBlankDocumentInNewWorkspace finds no
                // view left to close.
                CloseWorkspaceAction cwa = new CloseWorkspaceAction();
                this.appWorkspace.PerformAction(cwa);
                if (cwa.Cancelled)
                {
                    return;
                }

                Size newDocSize;
                // 1 gives 297 by 420 millimeters, which is 1123 by 1587 pixels; 2 gives 794 by
                // 1123; any other value gives the 800 by 600 default.
                switch (newFileDialog.paper_type)
                {
                    case 1:
                        newDocSize = PaperSizeInPixels(297, 420);
                        break;
                    case 2:
                        newDocSize = PaperSizeInPixels(210, 297);
                        break;
                    default:
                        newDocSize = this.appWorkspace.GetNewDocumentSize();
                        break;
                }
                this.appWorkspace.CreateBlankDocumentInNewWorkspace(newDocSize, Document.DefaultDpuUnit,
                    Document.GetDefaultDpu(Document.DefaultDpuUnit), false);
            }
        }

        private void mySybetorSpaceMenuItem_Click(object sender, EventArgs e)
        {
            ShowMySybetorSpaceForm();
        }

        private void uploadZuopinMenuItem_Click(object sender, EventArgs e)
        {
            DocumentWorkspace documentWorkspace = this.appWorkspace.ActiveDocumentWorkspace;
            if (documentWorkspace == null)
            {
                MessageBox.Show("请先新建或打开一幅作品，再上传。");
                return;
            }
            if (this.mySybetorSpaceForm == null || !this.mySybetorSpaceForm.CheckIfLoginLewangwang())
            {
                MessageBox.Show("请先登录乐画空间，再上传作品。");
                ShowMySybetorSpaceForm();
                return;
            }

            Document document = documentWorkspace.Document;
            string remotePath = null;
            using (LeAddZuopinTitleDescriptionDialog zuopinDialog = new LeAddZuopinTitleDescriptionDialog())
            {
                // A drawing that was never loaded or saved has no FileName, so the dialog gets no
                // preset title and remotePath stays null.
                if (document.FileName != null)
                {
                    zuopinDialog.SetZuopinTitle(Path.GetFileNameWithoutExtension(document.FileName));
                    if (!MySybetorSpaceForm.IsNewWork(document.FileName))
                    {
                        remotePath = MySybetorSpaceForm.GetCurrentRemotePath(document.FileName);
                    }
                    else if (document.FileName.StartsWith(Path.GetFullPath(MySybetorSpaceForm.GetTempSybetorFilesPath())))
                    {
                        // Downloaded from the space: it keeps its folder and its description.
                        remotePath = this.mySybetorSpaceForm.current_hua_file_remote_path;
                        if (File.Exists(document.FileName + ".txt"))
                        {
                            zuopinDialog.SetZuopinDescription(File.ReadAllText(document.FileName + ".txt"));
                        }
                    }
                    zuopinDialog.DisableZuopinCategoryEdit(remotePath);
                }
                if (zuopinDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                if (remotePath == null)
                {
                    // A null category becomes an empty string, so remotePath is never null past
                    // this point.
                    remotePath = zuopinDialog.GetZuopinCategorDir() ?? String.Empty;
                }

                string huaFile = MySybetorSpaceForm.GetTempSybetorFile();
                // SaveAsHua also points document.FileName at this temporary file and clears Dirty,
                // so AddWork below records the temporary path.
                document.SaveAsHua(huaFile);
                long huaFileSize = new FileInfo(huaFile).Length;
                // The limit applies to the PNG bytes on disk, not to the bitmap's dimensions.
                if (huaFileSize > MySybetorSpaceForm.LehuawangMaxHuaFileSize)
                {
                    MessageBox.Show("作品文件超过5MB，无法上传。");
                    return;
                }
                File.WriteAllText(huaFile + ".txt", zuopinDialog.GetZuopinDescription());

                string title = zuopinDialog.GetZuopinTitle();
                this.mySybetorSpaceForm.current_hua_file_remote_path = remotePath;
                // Because of &&, the description is uploaded only after the image upload succeeds,
                // and AddWork and the page change happen only when both uploads succeed.
                if (this.mySybetorSpaceForm.UploadFile(huaFile, title + ".hua", huaFileSize.ToString())
                    && this.mySybetorSpaceForm.UploadFile(huaFile + ".txt", title + ".hua.txt", new FileInfo(huaFile + ".txt").Length.ToString()))
                {
                    MySybetorSpaceForm.AddWork(document.FileName, remotePath);
                    this.mySybetorSpaceForm.SetWebBrowserPageView(MySybetorSpaceForm.SybetorSpaceUserHomePage);
                    ShowMySybetorSpaceForm();
                }
            }
        }

        /// <summary>
        /// Controls dock from the last added to the first, so topMenuBar, added second, takes the
        /// top strip before appWorkspace fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.topMenuBar = new PaintDotNet.TopMenuBar();
            this.appWorkspace = new PaintDotNet.AppWorkspace();
            this.SuspendLayout();
            // 
            // topMenuBar
            // 
            this.topMenuBar.Dock = System.Windows.Forms.DockStyle.Top;
            this.topMenuBar.Name = "topMenuBar";
            this.topMenuBar.newFileMenuItem.Click += new System.EventHandler(this.newFileMenuItem_Click);
            this.topMenuBar.mySybetorSpaceMenuItem.Click += new System.EventHandler(this.mySybetorSpaceMenuItem_Click);
            this.topMenuBar.uploadZuopinMenuItem.Click += new System.EventHandler(this.uploadZuopinMenuItem_Click);
            // 
            // appWorkspace
            // 
            this.appWorkspace.Dock = System.Windows.Forms.DockStyle.Fill;
            this.appWorkspace.Name = "appWorkspace";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 720);
            this.Controls.Add(this.appWorkspace);
            this.Controls.Add(this.topMenuBar);
            this.MainMenuStrip = this.topMenuBar;
            this.Name = "MainForm";
            this.Text = "Sybetor";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
