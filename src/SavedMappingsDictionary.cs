using System;
using System.Collections.Generic;

namespace PaintDotNet
{
    /// <summary>
    /// Each brush's saved int settings, by brush name. A brush with nothing saved is at its
    /// defaults, which its caller knows.
    /// </summary>
    public class SavedMappingsDictionary
    {
        public Dictionary<string, int[]> savedMappings = new Dictionary<string, int[]>();

        public void saveBrushSetting(string brushName, int brushSettingOffset, int value)
        {
            int[] settings;
            if (!savedMappings.TryGetValue(brushName, out settings))
            {
                settings = new int[brushSettingOffset + 1];
            }
            else if (settings.Length <= brushSettingOffset)
            {
                Array.Resize(ref settings, brushSettingOffset + 1);
            }
            settings[brushSettingOffset] = value;
            savedMappings[brushName] = settings;
        }

        public void resetBrushToDefault(string brushName)
        {
            savedMappings.Remove(brushName);
        }

        public void resetAllBrushesToDefault()
        {
            savedMappings.Clear();
        }
    }
}
