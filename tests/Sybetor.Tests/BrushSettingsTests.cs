/*
 * Checks SavedBrushSettings through its one shared Instance: settings saved under a brush name in
 * any letter case come back for that name in any case until it is reset, and Serialize writes a
 * line per brush into brushsetting.save in the startup folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PaintDotNet.Tests
{
    public class BrushSettingsTests
    {
        [Fact]
        public void ABrushKeepsItsSettingsWhateverTheLetterCaseUntilReset()
        {
            SavedBrushSettings settings = SavedBrushSettings.Instance;
            // The second argument is a slot and the third its value, as saved[2] reading 7 shows;
            // the save under "PENCIL" adds slot 5 to the same brush.
            settings.saveBrushSetting("Pencil", 2, 7);
            settings.saveBrushSetting("PENCIL", 5, 9);

            int[] saved = settings.getBrushSetting("pencil");
            Assert.Equal(7, saved[2]);
            Assert.Equal(9, saved[5]);

            settings.resetBrushSetting("pEnCiL");
            Assert.Null(settings.getBrushSetting("Pencil"));
        }

        [Fact]
        public void SerializeWritesEveryBrushAndItsValues()
        {
            SavedBrushSettings settings = SavedBrushSettings.Instance;
            settings.saveBrushSetting("Airbrush", 1, 4);
            settings.Serialize();

            string[] lines = File.ReadAllLines(Path.Combine(Application.StartupPath, "brushsetting.save"));
            // The expected line is the lowercased name, then the values by slot: slot 0, never
            // saved, as 0 and slot 1 as 4.
            Assert.Contains("airbrush 0 4", lines);
            // The settings are shared by every test, so the brush is reset to leave nothing
            // behind.
            settings.resetBrushSetting("airbrush");
        }
    }
}
