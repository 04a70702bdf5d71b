/*
 * Holds at most one drawing view at a time. Creating or opening a drawing builds a Document,
 * closes whatever view is showing and docks a new DocumentWorkspace to fill the control. Closing a
 * view removes and disposes it, which also disposes its Document and bitmap. Nothing here asks
 * about unsaved changes; the close action checks Dirty before it calls
 * CloseActiveDocumentWorkspace.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PaintDotNet.Actions;

namespace PaintDotNet
{
    /// <summary>
    /// The main window's drawing area. It holds one DocumentWorkspace at a time.
    /// </summary>
    public class AppWorkspace : UserControl
    {
        private DocumentWorkspace activeDocumentWorkspace = null;

        public AppWorkspace()
        {
            this.BackColor = SystemColors.AppWorkspace;
        }

        public DocumentWorkspace ActiveDocumentWorkspace
        {
            get
            {
                return this.activeDocumentWorkspace;
            }
        }

        public void PerformAction(CloseWorkspaceAction performMe)
        {
            performMe.PerformAction(this);
        }

        public Size GetNewDocumentSize()
        {
            return new Size(800, 600);
        }

        public void CreateBlankDocumentInNewWorkspace(Size size, MeasurementUnit dpuUnit, double dpu, bool isInitial)
        {
            Bitmap image = new Bitmap(size.Width, size.Height);
            using (Graphics g = Graphics.FromImage(image))
            {
                // Without this fill a new bitmap starts fully transparent.
                g.Clear(Color.White);
            }
            AddNewDocumentWorkspace(new Document(image, dpuUnit, dpu));
        }

        public void OpenFileInNewWorkspace(string fileName)
        {
            // Document.FromFile runs before AddNewDocumentWorkspace is called, so a file that
            // fails to load throws before the current drawing is closed.
            AddNewDocumentWorkspace(Document.FromFile(fileName));
        }

        public void CloseActiveDocumentWorkspace()
        {
            if (this.activeDocumentWorkspace != null)
            {
                this.Controls.Remove(this.activeDocumentWorkspace);
                this.activeDocumentWorkspace.Dispose();
                this.activeDocumentWorkspace = null;
            }
        }

        private void AddNewDocumentWorkspace(Document document)
        {
            // The old view is closed without asking; MainForm runs CloseWorkspaceAction first to
            // get the user's consent.
            CloseActiveDocumentWorkspace();
            this.activeDocumentWorkspace = new DocumentWorkspace(document);
            this.activeDocumentWorkspace.Dock = DockStyle.Fill;
            this.Controls.Add(this.activeDocumentWorkspace);
        }
    }
}
