namespace Masslets
{
    namespace Visual
    {
        using System;
        using System.Drawing;
        using System.Drawing.Imaging;
        using System.IO;
        using System.Runtime.InteropServices;

        public class Converters
        {
            /// <summary>
            /// The unmanaged size of a struct.
            /// </summary>
            public static int SizeOf(object structure)
            {
                return Marshal.SizeOf(structure);
            }

            /// <summary>
            /// Reads a struct of the same type as the given object from the pointer.
            /// </summary>
            public static object GetStructure(IntPtr ptr, object structure)
            {
                return Marshal.PtrToStructure(ptr, structure.GetType());
            }

            /// <summary>
            /// Copies a 24-bit bottom-up DIB, rows padded to 4 bytes, into a new Image whose
            /// row 0 is the picture's top line. The copy outlives the driver's buffer.
            /// </summary>
            public static Image dataToImage(int width, int height, Int32 data)
            {
                Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
                BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                int stride = (width * 3 + 3) & ~3;
                byte[] row = new byte[width * 3];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(new IntPtr(data + (long)(height - 1 - y) * stride), row, 0, row.Length);
                    Marshal.Copy(row, 0, bmpData.Scan0 + y * bmpData.Stride, row.Length);
                }
                bmp.UnlockBits(bmpData);
                return bmp;
            }

            /// <summary>
            /// The image encoded in the given format.
            /// </summary>
            public static byte[] imageToByteArray(Image img, ImageFormat format)
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    img.Save(ms, format);
                    return ms.ToArray();
                }
            }
        }
    }
}
