// Stand-in of the Unity engine: UnityEngine.ImageConversion, PNG/JPG decoding and encoding of a Texture2D,
// done with the StbImageSharp and StbImageWriteSharp packages.
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>Decodes a PNG or JPG into the texture, resizing it; false when the data is no image.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (System.Exception)
            {
                return false;
            }
            // Unity also changes the texture's format on load (RGB24 for a JPG, ARGB32 for a PNG).
            // This stub keeps no format and holds every image as four bytes a pixel, so a JPG gets
            // full alpha.
            tex.Resize(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
            {
                int source = (image.Height - 1 - y) * image.Width * 4;
                for (int x = 0; x < image.Width; x++, source += 4)
                    tex.m_Pixels[y * image.Width + x] = new Color32(image.Data[source], image.Data[source + 1], image.Data[source + 2], image.Data[source + 3]);
            }
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WritePng(TopDownBytes(tex), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDownBytes(tex), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }

        static byte[] TopDownBytes(Texture2D tex)
        {
            byte[] bytes = new byte[tex.width * tex.height * 4];
            int i = 0;
            for (int y = tex.height - 1; y >= 0; y--)
            {
                for (int x = 0; x < tex.width; x++)
                {
                    Color32 c = tex.m_Pixels[y * tex.width + x];
                    bytes[i++] = c.r;
                    bytes[i++] = c.g;
                    bytes[i++] = c.b;
                    bytes[i++] = c.a;
                }
            }
            return bytes;
        }
    }
}
