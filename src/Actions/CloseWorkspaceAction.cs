using System;
using System.Windows.Forms;

namespace PaintDotNet.Actions
{
    /// <summary>
    /// Closes the active drawing. A drawing with unsaved changes is closed only when the user
    /// agrees; otherwise the action is Cancelled and the drawing stays.
    /// </summary>
    public class CloseWorkspaceAction
    {
        private bool cancelled = false;

        public bool Cancelled
        {
            get
            {
                return this.cancelled;
            }
        }

        public void PerformAction(AppWorkspace appWorkspace)
        {
            DocumentWorkspace documentWorkspace = appWorkspace.ActiveDocumentWorkspace;
            if (documentWorkspace == null)
            {
                return;
            }
            if (documentWorkspace.Document.Dirty)
            {
                DialogResult result = MessageBox.Show("当前图像有尚未保存的修改，关闭后这些修改将丢失。确定要关闭吗？", "关闭图像",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (result != DialogResult.Yes)
                {
                    this.cancelled = true;
                    return;
                }
            }
            appWorkspace.CloseActiveDocumentWorkspace();
        }
    }
}
