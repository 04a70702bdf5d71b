/*
 * Keeps one shared, lazily created set of integer settings per brush, keyed by lowercased brush
 * name and starting from defaults. Serialize writes the settings as text to brushsetting.save in
 * the application's startup folder, and it also runs when the instance is finalized.
 */
using System;


namespace PaintDotNet
{
    public class SavedBrushSettings
    {
        SavedMappingsDictionary savedMappings;
        static SavedBrushSettings instance;
        string savedFiles = System.Windows.Forms.Application.StartupPath + "\\brushsetting.save";
        SavedBrushSettings()
        {
            savedMappings = new SavedMappingsDictionary();
            // Every brush starts at its default values before any setting is saved.
            savedMappings.resetAllBrushesToDefault();
        }

        /// <summary>
        /// Writes one line a brush: its name, then its values, separated by spaces.
        /// </summary>
        public void Serialize()
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            foreach (System.Collections.Generic.KeyValuePair<string, int[]> brush in savedMappings.savedMappings)
            {
                // For example, brush "round" with values 3 and 7 becomes the line "round 3 7".
                text.AppendLine(brush.Key + " " + String.Join(" ", brush.Value));
            }
            System.IO.File.WriteAllText(savedFiles, text.ToString());
        }

        /// <summary>
        /// Saving on finalization writes settings to disk even without an explicit Serialize call.
        /// </summary>
        ~SavedBrushSettings()
        {
            Serialize();
        }

        public static SavedBrushSettings Instance
        {
            get
            {
                // The instance is built on first access and reused afterwards.
                if (instance == null)
                    instance = new SavedBrushSettings();
                return instance;
            }
        }

        public void saveBrushSetting(string brushName, int brushSettingOffset, int value)
        {
            // Names are lowercased here and in the other accessors, so "Round" and "round" share
            // one entry.
            savedMappings.saveBrushSetting(brushName.ToLower(), brushSettingOffset, value);
        }

        public void resetBrushSetting(string brushName)
        {
            savedMappings.resetBrushToDefault(brushName.ToLower());
        }

        public int[] getBrushSetting(string brushName)
        {
            if (savedMappings.savedMappings.ContainsKey(brushName.ToLower()))
                return savedMappings.savedMappings[brushName.ToLower()];
            // An unknown brush name gives null rather than an empty array.
            return null;
        }
    }
}
