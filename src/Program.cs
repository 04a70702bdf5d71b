/*
 * Shows the license dialog and runs the main window only when its static success flag is set.
 */
using System;
using System.Windows.Forms;

namespace PaintDotNet
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                using (RequireLicenseClient licenseClient = new RequireLicenseClient())
                {
                    licenseClient.ShowDialog();
                }
                if (RequireLicenseClient.requireLiSucceed)
                {
                    Application.Run(new MainForm());
                }
            }
            finally
            {
                // Disconnecting and deleting the temporary files run even when the license check
                // fails or the main window throws.
                RequireLicenseClient.disconnect();
                MySybetorSpaceForm.DeleteTempSybetorFilesPath();
            }
        }
    }
}
