using DB;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;

namespace DalApi
{
    class StaticFunc
    {
        internal static byte[] PathToByteArray(string filePath)
        {
            if (!MimeMapping.GetMimeMapping(filePath).StartsWith("image/"))
                throw new Exception("File Format Not Supported");
            // Read through a managed stream: GDI+ on Mono does not map a path with backslashes.
            using (var stream = File.OpenRead(filePath))
            using (var imageBmp = new System.Drawing.Bitmap(stream))
            {
                MemoryStream ms = new MemoryStream();
                imageBmp.Save(ms, ImageFormat.Jpeg);
                // Rewinds the stream so Read copies from the start.
                ms.Position = 0;
                byte[] img = new byte[ms.Length];
                ms.Read(img, 0, (int)ms.Length);
                return img;
            }
        }

      
    }
}
