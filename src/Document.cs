/*
 * Holds one drawing's bitmap, its resolution unit and value, the full path of the file it last
 * came from or was saved to, and a dirty flag. Images load through a copied bitmap, so the source
 * file is not held open. Saving writes PNG data and clears the dirty flag. The Document owns its
 * bitmap and disposes it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PaintDotNet
{
    public enum MeasurementUnit
    {
        Pixel = 1,
        Inch = 2,
        Centimeter = 3
    }

    /// <summary>
    /// A drawing: its image, its resolution, the file it came from and whether it has changes
    /// that are not saved. The program's work file (.hua) holds the image as PNG data.
    /// </summary>
    public class Document : IDisposable
    {
        private Bitmap image;
        private MeasurementUnit dpuUnit;
        private double dpu;
        private string fileName = null;
        private bool dirty = false;

        public static MeasurementUnit DefaultDpuUnit
        {
            get
            {
                return MeasurementUnit.Inch;
            }
        }

        /// <summary>
        /// Inch gives 96, and Centimeter gives 96 / 2.54 (about 37.8), which is the same density
        /// per centimeter; Pixel and any other value give 1.
        /// </summary>
        public static double GetDefaultDpu(MeasurementUnit units)
        {
            switch (units)
            {
                case MeasurementUnit.Inch:
                    return 96.0;
                case MeasurementUnit.Centimeter:
                    return 96.0 / 2.54;
                default:
                    return 1.0;
            }
        }

        public Document(Bitmap image, MeasurementUnit dpuUnit, double dpu)
        {
            this.image = image;
            this.dpuUnit = dpuUnit;
            this.dpu = dpu;
        }

        public Bitmap Image
        {
            get
            {
                return this.image;
            }
        }

        public Size Size
        {
            get
            {
                return this.image.Size;
            }
        }

        public MeasurementUnit DpuUnit
        {
            get
            {
                return this.dpuUnit;
            }
        }

        public double Dpu
        {
            get
            {
                return this.dpu;
            }
        }

        public string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        public bool Dirty
        {
            get
            {
                return this.dirty;
            }

            set
            {
                this.dirty = value;
            }
        }

        /// <summary>
        /// Reads a .hua work file or an ordinary image file into a new bitmap, leaving the file free.
        /// </summary>
        public static Bitmap LoadImage(string fileName)
        {
            // Image.FromStream needs its stream for as long as the image lives, so the image is
            // copied into a new Bitmap before both are closed; the copy can then be saved over the
            // same file.
            using (FileStream stream = File.OpenRead(fileName))
            using (Image fileImage = System.Drawing.Image.FromStream(stream))
            {
                return new Bitmap(fileImage);
            }
        }

        public static Document FromFile(string fileName)
        {
            // Every loaded document gets inch units at 96, whatever resolution is stored in the
            // file.
            Document document = new Document(LoadImage(fileName), DefaultDpuUnit, GetDefaultDpu(DefaultDpuUnit));
            document.fileName = Path.GetFullPath(fileName);
            return document;
        }

        public void SaveAsHua(string fileName)
        {
            using (FileStream stream = File.Create(fileName))
            {
                this.image.Save(stream, ImageFormat.Png);
            }
            // FileName and Dirty change only after the PNG is fully written; if File.Create or
            // Save throws, both keep their old values.
            this.fileName = Path.GetFullPath(fileName);
            this.dirty = false;
        }

        public void Dispose()
        {
            this.image.Dispose();
        }
    }
}
