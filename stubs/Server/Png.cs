// Replaces the app's backend's aircraft image files: blank placeholder PNGs made on request.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

namespace Server;

/// <summary>
/// Draws a 128-pixel RGBA PNG: pixels whose centres lie inside the outline (even-odd crossing test)
/// are opaque grey, as is every pixel when the outline has under three points, and the rest stay
/// transparent; the rows are zlib-packed into IHDR, IDAT and IEND chunks, each ending in a CRC-32.
/// </summary>
public static class Png
{
    const int Size = 128;

    // A grey fill of the outline (unit range, origin at the centre, x along the body), transparent around
    // it; a full grey square when there is no outline.
    public static byte[] Silhouette((float x, float y)[] outline)
    {
        const int stride = Size * 4 + 1;
        var raw = new byte[Size * stride];
        for (int row = 0; row < Size; row++)
        {
            float y = 0.5f - (row + 0.5f) / Size;
            for (int col = 0; col < Size; col++)
            {
                if (outline.Length < 3 || Inside(outline, (col + 0.5f) / Size - 0.5f, y))
                {
                    int i = row * stride + 1 + col * 4;
                    raw[i] = raw[i + 1] = raw[i + 2] = 160;
                    raw[i + 3] = 255;
                }
            }
        }

        using var png = new MemoryStream();
        png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, Size);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), Size);
        header[8] = 8;  // bits per channel
        header[9] = 6;  // RGBA
        Chunk(png, "IHDR", header);
        using (var data = new MemoryStream())
        {
            using (var zlib = new ZLibStream(data, CompressionLevel.Optimal))
            {
                zlib.Write(raw);
            }
            Chunk(png, "IDAT", data.ToArray());
        }
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static bool Inside((float x, float y)[] poly, float x, float y)
    {
        bool inside = false;
        for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
        {
            if ((poly[i].y > y) != (poly[j].y > y) &&
                x < (poly[j].x - poly[i].x) * (y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
            {
                inside = !inside;
            }
        }
        return inside;
    }

    static void Chunk(Stream png, string type, byte[] data)
    {
        var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        var number = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
        png.Write(number);
        png.Write(body);
        uint crc = 0xFFFFFFFF;
        foreach (var b in body)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++)
            {
                crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
        }
        BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
        png.Write(number);
    }
}
