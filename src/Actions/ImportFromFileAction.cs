using System;
using System.Drawing;

namespace PaintDotNet.Actions
{
    /// <summary>
    /// Draws an image file onto the drawing, at its top left corner.
    /// </summary>
    public class ImportFromFileAction
    {
        public void PerformAction(DocumentWorkspace documentWorkspace, string fileName)
        {
            Document document = documentWorkspace.Document;
            using (Bitmap importedImage = Document.LoadImage(fileName))
            using (Graphics g = Graphics.FromImage(document.Image))
            {
                g.DrawImage(importedImage, 0, 0, importedImage.Width, importedImage.Height);
            }
            document.Dirty = true;
        }
    }
}
