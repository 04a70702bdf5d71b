/*
 * Hosts a web page in a maximized window and lets the app and the page talk to each other through
 * the page title and shared state. On load it visits the front page with an extra request header,
 * waits if no cookie has been captured yet, and returns to any page already showing. After each
 * completed page load it copies the page cookie, which is later used for the login check and for
 * uploads. A title starting with '.' runs a window command, and a title starting with
 * "SybetorFile." downloads a file into a temp folder. That file is then opened as a new workspace
 * or imported into the active document. The static main form and workspace fields must be set
 * before the window closes or a page triggers these actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PaintDotNet
{
    public class MySybetorSpaceForm : Form
    {
        public const string LehuawangDomainName = "http://www.paintspace.example/";
        public const string SybetorSpaceFrontPage = LehuawangDomainName + "lehuawang?lhMethod=FrontPage";
        public const string SybetorSpaceUserHomePage = LehuawangDomainName + "lehuawang?lhMethod=UserHomeDir";
        public const string SybetorSpaceUserUploadPage = LehuawangDomainName + "lehuawang?lhMethod=UserFileUpload";
        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes.
        /// </summary>
        public const int LehuawangMaxHuaFileSize = 5 * 1024 * 1024;
        /// <summary>
        /// UploadFile appends this after the filename and size query values.
        /// </summary>
        private const string SybetorSpaceUserUploadUrlTag = "&TagOfUploadingUserZuopin=(.)";

        /// <summary>
        /// Ends with a backslash so callers can append a bare filename directly.
        /// </summary>
        private static string tempSybetorFilesPath = Path.GetTempPath() + "SybetorFiles\\";

        /// <summary>
        /// Shared by every instance and holds local-path/remote-path pairs. Lookups compare
        /// Path.GetFullPath of the query against the stored path with ordinal, case-sensitive
        /// Equals. An entry only matches if it was added with a full path in the same form.
        /// </summary>
        private static List<WorkOnSybetor> works = new List<WorkOnSybetor>();

        private class WorkOnSybetor
        {
            public string file_path;
            public string remote_path;
            public WorkOnSybetor(string _file_path, string _remote_path)
            {
                file_path = _file_path;
                remote_path = _remote_path;
            }
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser mySybetorSpaceWebBrowser;

        public static MainForm sybetorAppMainForm = null;
        public static AppWorkspace sybetorAppAppWorkspace = null;

        /// <summary>
        /// Folder part of the remote path of the last work downloaded, ending in '/'. UploadFile
        /// puts it in front of the upload filename.
        /// </summary>
        public string current_hua_file_remote_path = null;

        /// <summary>
        /// Null until the first page finishes loading. After that it holds the raw document.cookie
        /// string.
        /// </summary>
        private string lehuawangUserCookie = null;

        /// <summary>
        /// Counts "SybetorFile." title changes. Only odd counts (1st, 3rd, ...) start a download.
        /// </summary>
        private int DocumentTitleChanged_fired_num = 0;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MySybetorSpaceForm));
            this.mySybetorSpaceWebBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // mySybetorSpaceWebBrowser
            // 
            this.mySybetorSpaceWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mySybetorSpaceWebBrowser.Location = new System.Drawing.Point(0, 0);
            this.mySybetorSpaceWebBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.mySybetorSpaceWebBrowser.Name = "mySybetorSpaceWebBrowser";
            this.mySybetorSpaceWebBrowser.Size = new System.Drawing.Size(292, 273);
            this.mySybetorSpaceWebBrowser.TabIndex = 0;
            this.mySybetorSpaceWebBrowser.DocumentTitleChanged += new System.EventHandler(this.leMySybetorSpaceWebBrowser_DocumentTitleChanged);
            this.mySybetorSpaceWebBrowser.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.leMySybetorSpaceWebBrowser_PreviewKeyDown);
            // 
            // MySybetorSpaceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.mySybetorSpaceWebBrowser);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MySybetorSpaceForm";
            this.Text = "乐画空间 - My Sybetor Space";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.LeMySybetorSpaceForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LeMySybetorSpaceForm_FormClosing);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Returns the remote path of the first entry whose stored path equals the full form of the
        /// given path, or null if there is none. Path.GetFullPath throws on an empty or invalid
        /// path.
        /// </summary>
        public static string GetCurrentRemotePath(string path)
        {
            if (works == null)
            {
                return null;
            }
            path = Path.GetFullPath(path);
            foreach(WorkOnSybetor work in works)
            {
                if (work.file_path.Equals(path))
                {
                    return work.remote_path;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the pair without checking for duplicates. Because lookups return the first match, a
        /// later entry for the same path is never returned.
        /// </summary>
        public static void AddWork(string path, string remote_path)
        {
            if (works == null)
            {
                works = new List<WorkOnSybetor>();
            }
            works.Add(new WorkOnSybetor(path, remote_path));
        }

        /// <summary>
        /// True when no stored entry has the same full path. It uses the same comparison as
        /// GetCurrentRemotePath.
        /// </summary>
        public static bool IsNewWork(string path)
        {
            if (works == null)
            {
                return true;
            }
            path = Path.GetFullPath(path);
            foreach (WorkOnSybetor work in works)
            {
                if (work.file_path.Equals(path))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs after every completed page load, so the cookie always reflects the latest page.
        /// </summary>
        private void NavigateLewangwang_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string cookie = mySybetorSpaceWebBrowser.Document.Cookie;
            if (lehuawangUserCookie != cookie)
            {
                lehuawangUserCookie = cookie;
            }
        }

        /// <summary>
        /// A single header line: the header name and app tag, then the OS version, user name,
        /// machine name and cookies folder, separated by " | ". SendSybetorExtendedHttpHeader
        /// passes it to Navigate.
        /// </summary>
        private string additionalHeaders = "X-Sybetor-App-Web-UA: SybetorApp-3.0.0(Beta); "
                                            + System.Environment.OSVersion.ToString() + " | "
                                            + System.Environment.UserName + " | "
                                            + System.Environment.MachineName + " | "
                                            + System.Environment.GetFolderPath(System.Environment.SpecialFolder.Cookies);

        /// <summary>
        /// The page showing before the call is reloaded afterwards without the header. On the first
        /// call the document is usually null, so only the front page is loaded.
        /// </summary>
        public void SendSybetorExtendedHttpHeader()
        {
            string url = null;
            if (mySybetorSpaceWebBrowser.Document != null)
            {
                url = mySybetorSpaceWebBrowser.Document.Url.ToString();
            }
            mySybetorSpaceWebBrowser.Navigate(SybetorSpaceFrontPage, null, null, additionalHeaders);
            // With no cookie yet, it blocks until the front page is complete so that
            // DocumentCompleted can capture the cookie first. If a cookie already exists, the
            // second Navigate follows at once.
            if (lehuawangUserCookie == null)
            {
                while (mySybetorSpaceWebBrowser.ReadyState != WebBrowserReadyState.Complete)
                {
                    // DoEvents pumps all pending messages, so title-change and key handlers can
                    // run inside this loop.
                    Application.DoEvents();
                }
            }
            if (url != null)
            {
                mySybetorSpaceWebBrowser.Navigate(url);
            }
        }

        public MySybetorSpaceForm()
        {
            InitializeComponent();
            // The cookie handler is hooked up here, after the designer code, rather than in
            // InitializeComponent.
            mySybetorSpaceWebBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(NavigateLewangwang_DocumentCompleted);
        }

        public void SetWebBrowserPageView(string url)
        {
            mySybetorSpaceWebBrowser.Navigate(url);
        }

        public void GetCookie()
        {
        }

        private void LeMySybetorSpaceForm_Load(object sender, EventArgs e)
        {
            mySybetorSpaceWebBrowser.AllowWebBrowserDrop = false;
            mySybetorSpaceWebBrowser.ScriptErrorsSuppressed = true;
            mySybetorSpaceWebBrowser.IsWebBrowserContextMenuEnabled = true;

            // Runs after the browser options are set, so they apply to the first navigation.
            SendSybetorExtendedHttpHeader();
        }

        /// <summary>
        /// Brings the main form back maximized and lets it reset its reference to this form. Throws
        /// if sybetorAppMainForm was never set.
        /// </summary>
        private void LeMySybetorSpaceForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            sybetorAppMainForm.WindowState = FormWindowState.Maximized;
            sybetorAppMainForm.Show();
            sybetorAppMainForm.ResetMySybetorSpaceForm();
        }

        private void CloseMySybetorSpaceForm()
        {
            Close();
        }

        /// <summary>
        /// Reached from a page title command. Both windows end up minimized, and the main form is
        /// also hidden.
        /// </summary>
        private void MinimizeMySybetorSpaceForm()
        {
            sybetorAppMainForm.Show();
            sybetorAppMainForm.WindowState = FormWindowState.Minimized;
            sybetorAppMainForm.Hide();
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Always switches back to the main form first. An empty path stops there, which is how
        /// Escape and the back command return without opening anything.
        /// </summary>
        private void BackToSybetorDrawing(string downloaded_img_file, bool is_ZuoPin_file)
        {
            sybetorAppMainForm.WindowState = FormWindowState.Maximized;
            sybetorAppMainForm.Show();
            this.Hide();

            if (downloaded_img_file.Equals(String.Empty))
            {
                return;
            }

            // A work replaces the current workspace. If the user cancels the close, for example at
            // a save prompt, nothing is opened.
            if (is_ZuoPin_file)
            {
                PaintDotNet.Actions.CloseWorkspaceAction cwa = new PaintDotNet.Actions.CloseWorkspaceAction();
                sybetorAppAppWorkspace.PerformAction(cwa);
                if (cwa.Cancelled)
                {
                    return;
                }

                try
                {
                    sybetorAppAppWorkspace.OpenFileInNewWorkspace(downloaded_img_file);
                }
                catch
                {
                    MessageBox.Show("无法打开这个乐画作品啊，请查~");
                }
            }
            else   //Sybetor appendix file
            {
                // An appendix file needs an active document to import into, so a blank one at the
                // default new-document size and resolution is created when none exists.
                if (sybetorAppAppWorkspace.ActiveDocumentWorkspace == null)
                {
                    System.Drawing.Size newDocSize = sybetorAppAppWorkspace.GetNewDocumentSize();
                    sybetorAppAppWorkspace.CreateBlankDocumentInNewWorkspace(newDocSize, Document.DefaultDpuUnit,
                                                                                Document.GetDefaultDpu(Document.DefaultDpuUnit),
                                                                                false);
                }

                if (sybetorAppAppWorkspace.ActiveDocumentWorkspace != null)
                {
                    sybetorAppAppWorkspace.ActiveDocumentWorkspace.PerformAction(new PaintDotNet.Actions.ImportFromFileAction(), downloaded_img_file);
                    return;
                }
                else
                {
                    MessageBox.Show("无法导入这个乐画素材啊，请查~");
                }
            }
        }

        /// <summary>
        /// Escape returns to drawing without loading a file.
        /// </summary>
        private void leMySybetorSpaceWebBrowser_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                BackToSybetorDrawing(String.Empty, false);
            }
        }

        /// <summary>
        /// Creates the folder on demand, so every caller gets a path that exists.
        /// </summary>
        public static string GetTempSybetorFilesPath()
        {
            if (!Directory.Exists(tempSybetorFilesPath))
            {
                Directory.CreateDirectory(tempSybetorFilesPath);
            }
            return tempSybetorFilesPath;
        }

        /// <summary>
        /// Removes the folder and everything in it. Any error, such as a file still in use, is
        /// ignored.
        /// </summary>
        public static void DeleteTempSybetorFilesPath()
        {
            if (Directory.Exists(tempSybetorFilesPath))
            {
                try
                {
                    Directory.Delete(tempSybetorFilesPath, true);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A fresh GUID name under the temp folder with the .hua extension. The folder is created
        /// if needed.
        /// </summary>
        public static string GetTempSybetorFile()
        {
            return GetTempSybetorFilesPath() + Guid.NewGuid().ToString() + ".hua";
        }

        /// <summary>
        /// Expects a site-root path starting with '/', such as "/a/b/c/d/pic.hua". url_from becomes
        /// the domain plus "a/b/c/d/pic.hua", and exact_filename becomes "pic.hua".
        /// </summary>
        private void DownloadUrlToFile(string url_root_filepath, bool is_ZuoPin_file)
        {
            if (url_root_filepath.Equals(String.Empty))
            {
                return;
            }
            string url_from = LehuawangDomainName + url_root_filepath.Substring(1);
            string exact_filename = url_root_filepath.Substring(url_root_filepath.LastIndexOf('/') + 1);
            string local_file = String.Empty;
            // Only a bare filename gets a local path. Otherwise local_file stays empty, the
            // download is skipped, and the failure message is shown.
            if (IsPlainLocalFileName(exact_filename))
            {
                local_file = GetTempSybetorFilesPath() + exact_filename;
            }
            if (is_ZuoPin_file)
            {
                // Drops three leading segments: "a/b/c/d/pic.hua" becomes "b/c/d/pic.hua", then
                // "c/d/pic.hua", then "d/pic.hua".
                current_hua_file_remote_path = url_root_filepath.Substring(url_root_filepath.IndexOf('/') + 1);
                current_hua_file_remote_path = current_hua_file_remote_path.Substring(current_hua_file_remote_path.IndexOf('/') + 1);
                current_hua_file_remote_path = current_hua_file_remote_path.Substring(current_hua_file_remote_path.IndexOf('/') + 1);
                // TrimEnd strips any trailing characters found in the filename, not the filename
                // as a suffix. Because the filename has no '/', it stops at the last slash:
                // "d/pic.hua" becomes "d/".
                current_hua_file_remote_path = current_hua_file_remote_path.TrimEnd(exact_filename.ToCharArray());
            }

            // A file already in the temp folder is reused without downloading it again.
            if (!local_file.Equals(String.Empty) && !File.Exists(local_file))
            {
                WebClient webClient = new WebClient();

                if (is_ZuoPin_file)
                {
                    try
                    {
                        // A work's description is fetched first from the same URL with ".txt"
                        // added. If that fails, a notice is shown and the main download still goes
                        // ahead.
                        webClient.DownloadFile(url_from + ".txt", local_file + ".txt");
                    }
                    catch (WebException)
                    {
                        MessageBox.Show("该作品没有提供描述。");
                    }
                }
                try
                {
                    webClient.DownloadFile(url_from, local_file);
                }
                catch (WebException)
                {
                    // An empty path marks the download as failed. Errors other than WebException
                    // propagate to the title handler, which shows their text.
                    local_file = String.Empty;
                }
                finally
                {
                    webClient.Dispose();
                }
            }

            if (!local_file.Equals(String.Empty))
            {
                BackToSybetorDrawing(local_file, is_ZuoPin_file);
            }
            else
            {
                if (is_ZuoPin_file)
                {
                    MessageBox.Show("该作品无法下载。请稍后再试。");
                }
                else
                {
                    MessageBox.Show("该素材无法下载。请稍后再试。");
                }
            }
        }

        /// <summary>
        /// Rejects "" and "..", because trimming dots from ".." leaves nothing. Also rejects
        /// "sub/x.hua", because GetFileName returns "x.hua", which differs from the input.
        /// </summary>
        private static bool IsPlainLocalFileName(string name)
        {
            return name.Length > 0
                && name.Trim('.').Length > 0
                && Path.GetFileName(name) == name;
        }

        private void leMySybetorSpaceWebBrowser_DocumentTitleChanged(object sender, EventArgs e)
        {
            string documentTitle = mySybetorSpaceWebBrowser.DocumentTitle;
            // Command titles start with '.'. Searching from index 1 finds the keyword anywhere
            // after the dot. The first keyword checked that matches wins.
            if (documentTitle.Length > 0 && documentTitle[0] == '.')
            {
                if (documentTitle.IndexOf("BackToSybetorDrawing", 1) > 0)
                {
                    BackToSybetorDrawing(String.Empty, false);
                }
                else if (documentTitle.IndexOf("MinimizeMySybetorSpaceForm", 1) > 0)
                {
                    MinimizeMySybetorSpaceForm();
                }
                else if (documentTitle.IndexOf("CloseMySybetorSpaceForm", 1) > 0)
                {
                    CloseMySybetorSpaceForm();
                }
                else if (documentTitle.IndexOf("WebBrowser.GoBack", 1) > 0)
                {
                    mySybetorSpaceWebBrowser.GoBack();
                }
                else if (documentTitle.IndexOf("WebBrowser.GoForward", 1) > 0)
                {
                    mySybetorSpaceWebBrowser.GoForward();
                }
                // Command titles never reach the file-download check.
                return;
            }
            // "SybetorFile." is 12 characters long, and the search is limited to the first 12, so
            // the title must start with it.
            if (documentTitle.Length >= 12 && documentTitle.IndexOf("SybetorFile.", 0, 12) >= 0)
            {
                try
                {
                    // The counter is incremented before the parity test, so the first matching
                    // title acts and the second is skipped.
                    DocumentTitleChanged_fired_num++;

                    if (DocumentTitleChanged_fired_num % 2 == 0)
                    {
                        return;
                    }

                    bool is_ZuoPin_file = true;
                    // "ZP:" must sit right after the prefix, at positions 12-14. Anything else
                    // there means an appendix file.
                    if (documentTitle.IndexOf("ZP:", 12, 3) < 0)
                    {
                        is_ZuoPin_file = false;
                    }
                    // Skips 15 characters whatever the marker is. "SybetorFile.ZP:/x/y/z/w/a.hua"
                    // yields "/x/y/z/w/a.hua". Titles shorter than 15 characters throw here or in
                    // the IndexOf above, and the exception text is shown.
                    DownloadUrlToFile(documentTitle.Substring(15), is_ZuoPin_file);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        public void RefreshWebBrowser()
        {
            // A complete refresh reloads the page instead of using cached content.
            mySybetorSpaceWebBrowser.Refresh(WebBrowserRefreshOption.Completely);
        }

        /// <summary>
        /// Counts as logged in only when the captured cookie text contains both names. The values
        /// themselves are not checked.
        /// </summary>
        public bool CheckIfLoginLewangwang()
        {
            if (lehuawangUserCookie != null
                && lehuawangUserCookie.Contains("lhUserName=") && lehuawangUserCookie.Contains("lhWebUserAgent="))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool UploadFile(string localFilepath, string newFilename, string filesize)
        {
            // The filename value is the escaped remote folder plus the new name, for example "d/"
            // + "x.hua". The size is appended unescaped.
            string destUrl = SybetorSpaceUserUploadPage + "&lhUserFilename=";
            if (current_hua_file_remote_path == null || current_hua_file_remote_path.Equals(String.Empty))
            {
                destUrl += Uri.EscapeDataString(newFilename);
            }
            else
            {
                destUrl += Uri.EscapeDataString(current_hua_file_remote_path + newFilename);
            }
            destUrl += "&lhUserFilesize=" + filesize;
            destUrl += MySybetorSpaceForm.SybetorSpaceUserUploadUrlTag;

            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(destUrl);
            req.Method = "POST";
            req.AllowAutoRedirect = true;
            // The request carries the cookie string captured from the browser page, so it uses the
            // same session.
            req.Headers.Add("Cookie", lehuawangUserCookie);
            // 5 * 60000 ms = 300,000 ms, which is five minutes.
            req.Timeout = 5 * 60000;

            // Read outside the try, so file errors reach the caller. An empty file returns false
            // without sending anything.
            byte[] postByte = File.ReadAllBytes(localFilepath);
            if (postByte.Length < 1)
            {
                return false;
            }
            try
            {
                Stream requestStream = req.GetRequestStream();
                requestStream.Write(postByte, 0, postByte.Length);
                requestStream.Close();

                using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
                {
                    // Only 200 counts as success. HttpWebRequest throws WebException for error
                    // status codes, which leads to the message and a false result.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception)
            {
                MessageBox.Show("因网络故障或繁忙，上传未成功，请稍后再试。");
            }
            return false;
        }
    }
}
