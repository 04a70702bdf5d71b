/*
 * Exercises the main form by clicking its new-file menu item while ModalAnswers fills in each
 * dialog the click opens, then reads the resulting document back through private fields with
 * TestSupport.Field. NewDrawing and ChoosePaper are also used by PortalTests to make drawings
 * before uploading. The file tests skip the form and drive an AppWorkspace directly: they write a
 * temporary file, open or import it, check pixels, size and flags, and then delete the file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PaintDotNet.Actions;
using Xunit;

namespace PaintDotNet.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Builds a dialog answer that ticks the named radio button and closes the form with OK;
        /// the name must match a field of the answered form, or Field throws MissingFieldException.
        /// </summary>
        internal static Action<Form> ChoosePaper(string radioButtonName)
        {
            return form =>
            {
                TestSupport.Field<RadioButton>(form, radioButtonName).Checked = true;
                form.DialogResult = DialogResult.OK;
            };
        }

        /// <summary>
        /// Returns the active workspace's document after the click, or null when there is none.
        /// When the click ends without a new drawing, the previous document is still active, which
        /// the tests check with Assert.Same.
        /// </summary>
        internal static Document NewDrawing(MainForm mainForm, params Action<Form>[] answers)
        {
            // Disposing the answers stops their timer, so answers left unused do not reach dialogs
            // opened later.
            using (new ModalAnswers(answers))
            {
                TestSupport.Field<ToolStripMenuItem>(TestSupport.Field<TopMenuBar>(mainForm, "topMenuBar"), "newFileMenuItem").PerformClick();
            }
            DocumentWorkspace documentWorkspace = TestSupport.Field<AppWorkspace>(mainForm, "appWorkspace").ActiveDocumentWorkspace;
            return documentWorkspace == null ? null : documentWorkspace.Document;
        }

        private static string TempFile(string extension)
        {
            // A GUID name keeps runs from clashing; each caller deletes the file itself.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + extension);
        }

        [Fact]
        public void NewA4DrawingIsWhiteAt96Dpi()
        {
            using (MainForm mainForm = new MainForm())
            {
                mainForm.Show();
                Document document = NewDrawing(mainForm, ChoosePaper("a4_radioButton"));

                // A4 is 210 by 297 mm; at 96 dpi that is 210/25.4*96 ≈ 793.7 and 297/25.4*96 ≈
                // 1122.5 pixels, rounded to 794 by 1123.
                Assert.Equal(new Size(794, 1123), document.Size);
                Assert.Equal(MeasurementUnit.Inch, document.DpuUnit);
                Assert.Equal(96.0, document.Dpu);
                // (400, 600) lies inside the page, so white there shows the blank fill.
                Assert.Equal(Color.White.ToArgb(), document.Image.GetPixel(400, 600).ToArgb());
            }
        }

        [Fact]
        public void PaperSizesAndCancel()
        {
            using (MainForm mainForm = new MainForm())
            {
                mainForm.Show();
                // A3 is 297 by 420 mm, which gives 1123 by 1587 pixels at 96 dpi.
                Assert.Equal(new Size(1123, 1587), NewDrawing(mainForm, ChoosePaper("a3_radioButton")).Size);
                Document custom = NewDrawing(mainForm, ChoosePaper("custom_radioButton"));
                // The custom choice takes the size that GetNewDocumentSize reports rather than a
                // paper size.
                Assert.Equal(TestSupport.Field<AppWorkspace>(mainForm, "appWorkspace").GetNewDocumentSize(), custom.Size);
                // Cancel keeps the current drawing, so the same document object is still active.
                Assert.Same(custom, NewDrawing(mainForm, ModalAnswers.Press(DialogResult.Cancel)));
            }
        }

        [Fact]
        public void ClosingAChangedDrawingAsksFirst()
        {
            using (MainForm mainForm = new MainForm())
            {
                mainForm.Show();
                Document changed = NewDrawing(mainForm, ChoosePaper("a4_radioButton"));
                // A dirty document makes the next new-drawing request ask before closing it;
                // answers go to modal forms in the order they appear, so the paper dialog comes
                // first, then the prompt.
                changed.Dirty = true;

                // No at the prompt keeps the changed drawing open.
                Assert.Same(changed, NewDrawing(mainForm, ChoosePaper("a3_radioButton"), ModalAnswers.Press(DialogResult.No)));
                Assert.Equal(new Size(1123, 1587), NewDrawing(mainForm, ChoosePaper("a3_radioButton"), ModalAnswers.Press(DialogResult.Yes)).Size);
            }
        }

        [Fact]
        public void AHuaFileOpensAsTheDrawingItHolds()
        {
            string huaFile = TempFile(".hua");
            using (AppWorkspace appWorkspace = new AppWorkspace())
            {
                // A 30 by 20 drawing with one blue pixel, so the reopened copy can be checked
                // pixel by pixel.
                appWorkspace.CreateBlankDocumentInNewWorkspace(new Size(30, 20), MeasurementUnit.Inch, 96, false);
                appWorkspace.ActiveDocumentWorkspace.Document.Image.SetPixel(3, 4, Color.Blue);
                appWorkspace.ActiveDocumentWorkspace.Document.SaveAsHua(huaFile);

                appWorkspace.OpenFileInNewWorkspace(huaFile);
                Document opened = appWorkspace.ActiveDocumentWorkspace.Document;
                Assert.Equal(new Size(30, 20), opened.Size);
                Assert.Equal(Color.Blue.ToArgb(), opened.Image.GetPixel(3, 4).ToArgb());
                // Opening records the full path and leaves the document unmarked as changed.
                Assert.Equal(Path.GetFullPath(huaFile), opened.FileName);
                Assert.False(opened.Dirty);
            }
            File.Delete(huaFile);
        }

        [Fact]
        public void ImportingAnImageDrawsItOntoTheDrawing()
        {
            string imageFile = TempFile(".png");
            using (Bitmap red = new Bitmap(10, 10))
            {
                using (Graphics g = Graphics.FromImage(red))
                {
                    g.Clear(Color.Red);
                }
                red.Save(imageFile);
            }
            using (AppWorkspace appWorkspace = new AppWorkspace())
            {
                appWorkspace.CreateBlankDocumentInNewWorkspace(new Size(40, 40), MeasurementUnit.Inch, 96, false);
                // The import action takes the file path as its argument; the test expects the 10
                // by 10 picture at the top-left, so (5, 5) turns red while (20, 20) on the 40 by
                // 40 page stays white.
                appWorkspace.ActiveDocumentWorkspace.PerformAction(new ImportFromFileAction(), imageFile);

                Document document = appWorkspace.ActiveDocumentWorkspace.Document;
                Assert.Equal(Color.Red.ToArgb(), document.Image.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.White.ToArgb(), document.Image.GetPixel(20, 20).ToArgb());
                // Importing counts as a change.
                Assert.True(document.Dirty);
            }
            File.Delete(imageFile);
        }
    }
}
