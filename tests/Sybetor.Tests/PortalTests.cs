/*
 * Runs the portal space form against a local Python server that PortalFixture starts; the server
 * serves files from a temporary folder and is reached through http_proxy. Tests place images and
 * .txt descriptions in that folder, point the space's web browser at Title pages whose titles name
 * a work (ZP) or a material (SC) path, and pump messages until the main form reacts. Uploads go
 * through the upload menu item and the title and description dialog, both answered by
 * ModalAnswers, and the results are checked as files in the folder. All tests in the class share
 * one server and folder through IClassFixture.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace PaintDotNet.Tests
{
    /// <summary>
    /// The portal stand-in (stubs/portal.py) on a free port of 127.0.0.1, reached through
    /// http_proxy, and the page engine stand-in for the WebBrowser.
    /// </summary>
    public sealed class PortalFixture : IDisposable
    {
        /// <summary>
        /// Unique for each fixture; the server gets it as its root, and PutImage writes under it.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "portal-" + Guid.NewGuid());
        private readonly Process portal;

        /// <summary>
        /// Searches upward from the test's base directory for the folder that holds
        /// stubs/portal.py.
        /// </summary>
        public PortalFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "portal.py")))
            {
                // TrimEnd drops the trailing slash that BaseDirectory carries, so GetDirectoryName
                // yields the parent rather than the same folder.
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            // FreePort releases the port again, so the server can bind to it.
            int port = TestSupport.FreePort();

            Directory.CreateDirectory(Folder);
            // The script gets the port and the folder as arguments; the paths are quoted in case
            // they contain spaces.
            portal = Process.Start(new ProcessStartInfo("python3", String.Format("\"{0}\" {1} \"{2}\"",
                Path.Combine(root, "stubs", "portal.py"), port, Folder)) { UseShellExecute = false });
            // Set for the whole process, so requests that honour http_proxy go to the local
            // server.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("MONO_BROWSER_ENGINE", "webkit");
            // The process may start before it listens, so this waits until a TCP connect succeeds,
            // up to PumpUntil's default of 15 seconds.
            TestSupport.PumpUntil(() =>
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        return true;
                    }
                }
                catch (SocketException)
                {
                    return false;
                }
            });
            // Clears the space's temporary download folder, so the file-exists checks do not see
            // files left by earlier runs.
            MySybetorSpaceForm.DeleteTempSybetorFilesPath();
        }

        /// <summary>
        /// Kills the server and removes every file that the tests wrote or uploaded.
        /// </summary>
        public void Dispose()
        {
            portal.Kill();
            Directory.Delete(Folder, true);
        }
    }

    public class PortalTests : IClassFixture<PortalFixture>
    {
        private readonly PortalFixture portal;

        public PortalTests(PortalFixture portal)
        {
            this.portal = portal;
        }

        /// <summary>
        /// The space reacts to the lhTitle value; titles such as SybetorFile.ZP:/files/... and
        /// SybetorFile.SC:/files/... name a work or a material.
        /// </summary>
        private static string TitlePage(string title)
        {
            return MySybetorSpaceForm.LehuawangDomainName + "lehuawang?lhMethod=Title&lhTitle=" + Uri.EscapeDataString(title);
        }

        /// <summary>
        /// Writes a 20 by 10 single-colour image as PNG data whatever the extension, creating its
        /// folders; the work tests open such a file named .hua.
        /// </summary>
        private string PutImage(string userPath, Color color)
        {
            string file = Path.Combine(portal.Folder, userPath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (Bitmap image = new Bitmap(20, 10))
            {
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(color);
                }
                image.Save(file, ImageFormat.Png);
            }
            return file;
        }

        /// <summary>
        /// Opening the space hides the main form; the form object is then read from its private
        /// field.
        /// </summary>
        private static MySybetorSpaceForm OpenSpace(MainForm mainForm)
        {
            ClickMenu(mainForm, "mySybetorSpaceMenuItem");
            return TestSupport.Field<MySybetorSpaceForm>(mainForm, "mySybetorSpaceForm");
        }

        private static void ClickMenu(MainForm mainForm, string itemName)
        {
            TestSupport.Field<ToolStripMenuItem>(TestSupport.Field<TopMenuBar>(mainForm, "topMenuBar"), itemName).PerformClick();
        }

        private static Document ActiveDocument(MainForm mainForm)
        {
            DocumentWorkspace documentWorkspace = TestSupport.Field<AppWorkspace>(mainForm, "appWorkspace").ActiveDocumentWorkspace;
            return documentWorkspace == null ? null : documentWorkspace.Document;
        }

        /// <summary>
        /// Navigates to the login page for the user, then pumps until the form reports a login.
        /// </summary>
        private static void LogIn(MySybetorSpaceForm space, string user)
        {
            space.SetWebBrowserPageView(MySybetorSpaceForm.LehuawangDomainName + "lehuawang?lhMethod=Login&lhUserName=" + user);
            TestSupport.PumpUntil(space.CheckIfLoginLewangwang);
        }

        private static string PageTitle(MySybetorSpaceForm space)
        {
            return TestSupport.Field<WebBrowser>(space, "mySybetorSpaceWebBrowser").DocumentTitle;
        }

        /// <summary>
        /// Fills in the title and description dialog; a null category leaves the combo box as it
        /// is.
        /// </summary>
        private static Action<Form> Describe(string title, string description, string category)
        {
            return form =>
            {
                TestSupport.Field<TextBox>(form, "leZuopinTitleTextBox").Text = title;
                TestSupport.Field<TextBox>(form, "leZuopinDescriptionTextBox").Text = description;
                if (category != null)
                {
                    TestSupport.Field<ComboBox>(form, "leZuopinCategoryComboBox").Text = category;
                }
                form.DialogResult = DialogResult.OK;
            };
        }

        [Fact]
        public void AWorkNamedByAPageTitleOpensInANewWorkspace()
        {
            PutImage("bob/人物/w1.hua", Color.Green);
            // The .txt file beside a work holds its description.
            File.WriteAllText(Path.Combine(portal.Folder, "bob/人物/w1.hua.txt"), "绿");
            using (MainForm mainForm = new MainForm())
            {
                mainForm.Show();
                MySybetorSpaceForm space = OpenSpace(mainForm);
                Assert.False(mainForm.Visible);

                // Navigating to a title that names a work makes the space download it, so the test
                // waits for the workspace to get a document.
                space.SetWebBrowserPageView(TitlePage("SybetorFile.ZP:/files/bob/人物/w1.hua"));
                TestSupport.PumpUntil(() => ActiveDocument(mainForm) != null);

                Document work = ActiveDocument(mainForm);
                Assert.Equal(Color.Green.ToArgb(), work.Image.GetPixel(1, 1).ToArgb());
                // The download is kept under the space's temporary folder by its file name.
                Assert.True(File.Exists(MySybetorSpaceForm.GetTempSybetorFilesPath() + "w1.hua"));
                Assert.True(mainForm.Visible);
                Assert.False(space.Visible);
                // The remembered remote folder is the part between the user folder and the file
                // name, with a trailing slash: files/<user>/人物/w1.hua gives 人物/.
                Assert.Equal("人物/", space.current_hua_file_remote_path);
                space.Close();
            }
        }

        [Fact]
        public void UploadStoresTheWorkAndItsDescriptionThenShowsTheHomePage()
        {
            using (MainForm mainForm = new MainForm())
            {
                mainForm.Show();
                LogIn(OpenSpace(mainForm), "carol");
                // Logging in through the space hides the main form, so the test shows it again
                // before making a drawing.
                mainForm.Show();
                MainWindowTests.NewDrawing(mainForm, MainWindowTests.ChoosePaper("a4_radioButton"));

                // The category becomes a subfolder under the user's folder.
                using (new ModalAnswers(Describe("春天", "花开", "人物")))
                {
                    ClickMenu(mainForm, "uploadZuopinMenuItem");
                }

                MySybetorSpaceForm space = TestSupport.Field<MySybetorSpaceForm>(mainForm, "mySybetorSpaceForm");
                // A successful upload ends on the user's home page, identified here by its title.
                TestSupport.PumpUntil(() => PageTitle(space) == "carol 的作品");
                // The description lands as title.hua.txt beside title.hua in user/category, and
                // the stored image keeps the A4 size.
                Assert.Equal("花开", File.ReadAllText(Path.Combine(portal.Folder, "carol/人物/春天.hua.txt")));
                using (Bitmap stored = Document.LoadImage(Path.Combine(portal.Folder, "carol/人物/春天.hua")))
                {
                    Assert.Equal(new Size(794, 1123), stored.Size);
                }
                Assert.False(mainForm.Visible);
                space.Close();
            }
        }

        [Fact]
        public void UploadNeedsADrawingAndALogin()
        {
            using (MainForm mainForm = new MainForm())
            {
                mainForm.Show();
                using (ModalAnswers answers = new ModalAnswers(ModalAnswers.Press(DialogResult.OK)))
                {
                    ClickMenu(mainForm, "uploadZuopinMenuItem");
                    // With no drawing open, the upload shows only this message box.
                    Assert.Equal(new[] { "请先新建或打开一幅作品，再上传。" }, answers.Messages);
                }
                // No space form was ever created.
                Assert.Null(TestSupport.Field<MySybetorSpaceForm>(mainForm, "mySybetorSpaceForm"));

                MainWindowTests.NewDrawing(mainForm, MainWindowTests.ChoosePaper("custom_radioButton"));
                using (ModalAnswers answers = new ModalAnswers(ModalAnswers.Press(DialogResult.OK)))
                {
                    ClickMenu(mainForm, "uploadZuopinMenuItem");
                    // With a drawing but no login, this message is shown and the space opens so
                    // the user can log in.
                    Assert.Equal(new[] { "请先登录乐画空间，再上传作品。" }, answers.Messages);
                }
                MySybetorSpaceForm space = TestSupport.Field<MySybetorSpaceForm>(mainForm, "mySybetorSpaceForm");
                Assert.True(space.Visible);
                Assert.False(space.CheckIfLoginLewangwang());
                space.Close();
            }
        }

        [Fact]
        public void AnUploadThatCannotReachThePortalSaysSo()
        {
            using (MainForm mainForm = new MainForm())
            {
                mainForm.Show();
                LogIn(OpenSpace(mainForm), "fred");
                mainForm.Show();
                MainWindowTests.NewDrawing(mainForm, MainWindowTests.ChoosePaper("custom_radioButton"));
                IWebProxy proxy = WebRequest.DefaultWebProxy;
                // Nothing listens on loopback port 1, so the upload request fails; the old proxy
                // is restored in finally so later tests reach the server again.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:1");
                try
                {
                    // Two answers: the description dialog, then the failure message box.
                    using (ModalAnswers answers = new ModalAnswers(Describe("秋", "叶", null), ModalAnswers.Press(DialogResult.OK)))
                    {
                        ClickMenu(mainForm, "uploadZuopinMenuItem");
                        Assert.Equal(new[] { "因网络故障或繁忙，上传未成功，请稍后再试。" }, answers.Messages);
                    }
                }
                finally
                {
                    WebRequest.DefaultWebProxy = proxy;
                }
                Assert.True(mainForm.Visible);
                TestSupport.Field<MySybetorSpaceForm>(mainForm, "mySybetorSpaceForm").Close();
            }
        }

        [Fact]
        public void TheUploadButtonNeedsBothATitleAndADescription()
        {
            using (LeAddZuopinTitleDescriptionDialog dialog = new LeAddZuopinTitleDescriptionDialog())
            {
                dialog.Show();
                Button accept = TestSupport.Field<Button>(dialog, "buttonAccept");
                // Accept is enabled only while both the title and the description are non-empty,
                // checked again after each change.
                Assert.False(accept.Enabled);
                dialog.SetZuopinTitle("春天");
                dialog.SetZuopinDescription("花开");
                Assert.True(accept.Enabled);
                dialog.SetZuopinTitle("");
                Assert.False(accept.Enabled);
                dialog.SetZuopinTitle("春天");
                dialog.SetZuopinDescription("");
                Assert.False(accept.Enabled);
            }
        }

        [Fact]
        public void AWorkOnTheSpaceKeepsItsFolderAndANewOneWithoutCategoryGoesToTheRoot()
        {
            PutImage("dave/风景/w2.hua", Color.Blue);
            File.WriteAllText(Path.Combine(portal.Folder, "dave/风景/w2.hua.txt"), "山");
            using (MainForm mainForm = new MainForm())
            {
                mainForm.Show();
                MySybetorSpaceForm space = OpenSpace(mainForm);
                LogIn(space, "dave");
                space.SetWebBrowserPageView(TitlePage("SybetorFile.ZP:/files/dave/风景/w2.hua"));
                TestSupport.PumpUntil(() => ActiveDocument(mainForm) != null);
                // Removing the downloaded work's folder on the server lets the next check show
                // that uploading writes it back there.
                Directory.Delete(Path.Combine(portal.Folder, "dave/风景"), true);

                string description = null;
                bool categoryShown = true;
                // Records what the dialog shows for a work from the space: its stored description
                // and whether the category box is visible.
                Action<Form> keepAsItIs = form =>
                {
                    description = TestSupport.Field<TextBox>(form, "leZuopinDescriptionTextBox").Text;
                    categoryShown = TestSupport.Field<ComboBox>(form, "leZuopinCategoryComboBox").Visible;
                    form.DialogResult = DialogResult.OK;
                };
                using (new ModalAnswers(keepAsItIs))
                {
                    ClickMenu(mainForm, "uploadZuopinMenuItem");
                }
                Assert.Equal("山", description);
                // A work from the space hides the category box, because it keeps its own folder.
                Assert.False(categoryShown);
                Assert.True(File.Exists(Path.Combine(portal.Folder, "dave/风景/w2.hua")));

                mainForm.Show();
                // While that work is still the active drawing, a new title with a category still
                // lands in the work's folder, not in the category given.
                using (new ModalAnswers(Describe("w3", "又一张", "人物")))
                {
                    ClickMenu(mainForm, "uploadZuopinMenuItem");
                }
                Assert.True(File.Exists(Path.Combine(portal.Folder, "dave/风景/w3.hua")));

                mainForm.Show();
                // A new blank drawing uploaded with no category is stored at the root of the
                // user's folder.
                MainWindowTests.NewDrawing(mainForm, MainWindowTests.ChoosePaper("custom_radioButton"));
                using (new ModalAnswers(Describe("w4", "新的", null)))
                {
                    ClickMenu(mainForm, "uploadZuopinMenuItem");
                }
                Assert.True(File.Exists(Path.Combine(portal.Folder, "dave/w4.hua")));
                space.Close();
            }
        }

        /// <summary>
        /// Backslashes become slashes and one trailing slash is kept; text with angle brackets,
        /// names starting with a dot, and empty text all give null.
        /// </summary>
        [Theory]
        [InlineData("人物\\风景", "人物/风景/")]
        [InlineData("人物/", "人物/")]
        [InlineData("<...>", null)]
        [InlineData(".hidden", null)]
        [InlineData("", null)]
        public void CategoryFolderRules(string category, string folder)
        {
            using (LeAddZuopinTitleDescriptionDialog dialog = new LeAddZuopinTitleDescriptionDialog())
            {
                // The dialog is never shown; the combo box text alone decides GetZuopinCategorDir.
                TestSupport.Field<ComboBox>(dialog, "leZuopinCategoryComboBox").Text = category;
                Assert.Equal(folder, dialog.GetZuopinCategorDir());
            }
        }

        [Fact]
        public void MaterialIsImportedIntoTheActiveDrawingOrANewBlankOne()
        {
            PutImage("erin/素材/red.png", Color.Red);
            PutImage("erin/素材/blue.png", Color.Blue);
            using (MainForm mainForm = new MainForm())
            {
                mainForm.Show();
                MySybetorSpaceForm space = OpenSpace(mainForm);
                // With no drawing open, material goes into a new blank drawing of the default
                // new-document size; the 20 by 10 image covers (1, 1) but not (100, 100).
                space.SetWebBrowserPageView(TitlePage("SybetorFile.SC:/files/erin/素材/red.png"));
                TestSupport.PumpUntil(() => ActiveDocument(mainForm) != null);
                Document drawing = ActiveDocument(mainForm);
                Assert.Equal(TestSupport.Field<AppWorkspace>(mainForm, "appWorkspace").GetNewDocumentSize(), drawing.Size);
                Assert.Equal(Color.Red.ToArgb(), drawing.Image.GetPixel(1, 1).ToArgb());
                Assert.Equal(Color.White.ToArgb(), drawing.Image.GetPixel(100, 100).ToArgb());

                // A second material is imported into the same drawing, so the test waits for the
                // pixel to change rather than for a new document.
                space.SetWebBrowserPageView(TitlePage("SybetorFile.SC:/files/erin/素材/blue.png"));
                TestSupport.PumpUntil(() => drawing.Image.GetPixel(1, 1).ToArgb() == Color.Blue.ToArgb());
                Assert.Same(drawing, ActiveDocument(mainForm));
                space.Close();
            }
        }

        [Fact]
        public void AMissingWorkSaysItCannotBeDownloaded()
        {
            using (MainForm mainForm = new MainForm())
            {
                mainForm.Show();
                MySybetorSpaceForm space = OpenSpace(mainForm);
                // A missing work brings up two message boxes, the missing description first and
                // then the failed download, and each is answered with OK.
                using (ModalAnswers answers = new ModalAnswers(ModalAnswers.Press(DialogResult.OK), ModalAnswers.Press(DialogResult.OK)))
                {
                    space.SetWebBrowserPageView(TitlePage("SybetorFile.ZP:/files/erin/none.hua"));
                    TestSupport.PumpUntil(() => answers.Messages.Count == 2);
                    Assert.Equal(new[] { "该作品没有提供描述。", "该作品无法下载。请稍后再试。" }, answers.Messages);
                }
                // No document opens and the space stays visible.
                Assert.Null(ActiveDocument(mainForm));
                Assert.True(space.Visible);
                space.Close();
            }
        }
    }
}

