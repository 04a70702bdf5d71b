using System;
using System.Drawing;

namespace PaintDotNet
{
    public static class Utility
    {
        /// <summary>
        /// The color that stands for "see-through" in the program's icon images.
        /// </summary>
        public static readonly Color TransparentKey = Color.FromArgb(255, 0, 255);

        public static Icon ImageToIcon(Image image, Color seeThru)
        {
            Bitmap bitmap = new Bitmap(image);
            bitmap.MakeTransparent(seeThru);
            return Icon.FromHandle(bitmap.GetHicon());
        }
    }
}
