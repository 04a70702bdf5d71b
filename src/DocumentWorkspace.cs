/*
 * Shows a Document's bitmap in an auto-sized PictureBox inside an auto-scrolling panel, so scroll
 * bars appear when the image is larger than the panel; the view owns that Document.
 */
using System;
using System.Windows.Forms;
using PaintDotNet.Actions;

namespace PaintDotNet
{
    /// <summary>
    /// Shows one Document's image, scrolled when it is larger than the window.
    /// </summary>
    public class DocumentWorkspace : Panel
    {
        private PictureBox documentPictureBox;
        private Document document;

        public DocumentWorkspace(Document document)
        {
            InitializeComponent();
            this.document = document;
            this.documentPictureBox.Image = document.Image;
        }

        public Document Document
        {
            get
            {
                return this.document;
            }
        }

        public void PerformAction(ImportFromFileAction performMe, string fileName)
        {
            performMe.PerformAction(this, fileName);
            // The import draws into the same bitmap that the PictureBox shows, so a repaint is all
            // that is needed.
            this.documentPictureBox.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the view disposes the Document and its bitmap.
                this.document.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.documentPictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.documentPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // documentPictureBox
            // 
            this.documentPictureBox.Location = new System.Drawing.Point(0, 0);
            this.documentPictureBox.Name = "documentPictureBox";
            this.documentPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.documentPictureBox.TabStop = false;
            // 
            // DocumentWorkspace
            // 
            this.AutoScroll = true;
            this.Controls.Add(this.documentPictureBox);
            this.Name = "DocumentWorkspace";
            ((System.ComponentModel.ISupportInitialize)(this.documentPictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
