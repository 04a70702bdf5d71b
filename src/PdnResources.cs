/*
 * Looks up the program's embedded texts by name through one ResourceManager shared by the whole
 * class, and loads embedded images from the manifest resource stream named after them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;

namespace PaintDotNet
{
    /// <summary>
    /// The program's own texts (Resources\Strings.resx) and images (Resources\*.png), both
    /// embedded in the program.
    /// </summary>
    public static class PdnResources
    {
        private static ResourceManager strings = new ResourceManager("PaintDotNet.Resources.Strings", typeof(PdnResources).Assembly);

        public static string GetString(string stringName)
        {
            return strings.GetString(stringName);
        }

        public static Image GetImage(string imageName)
        {
            // The image name only gets the namespace prefix, so "brush.png" must be embedded as
            // "PaintDotNet.Resources.brush.png".
            Stream stream = typeof(PdnResources).Assembly.GetManifestResourceStream("PaintDotNet.Resources." + imageName);
            return Image.FromStream(stream);
        }
    }
}
