// Item images of the world's items (img.pddpic.com, img.alicdn.com, cbu01.alicdn.com/img): PNG pictures made on the
// fly, sized by the world's "images" (url -> [width, height]) or 800x800, coloured from the address.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Text;

static partial class Site
{
    static void Images()
    {
        Handlers["img.pddpic.com"] = Image;
        Handlers["img.alicdn.com"] = Image;
    }

    static Task Image(HttpContext ctx)
    {
        string url = "https://" + ctx.Request.Host.Host + ctx.Request.Path;
        var size = World.At("images", url);
        int w = (int?)size?[0] ?? 800, h = (int?)size?[1] ?? 800;
        int seed = url.GetHashCode();
        ctx.Response.ContentType = "image/png";
        return ctx.Response.Body.WriteAsync(Png(w, h, (byte)seed, (byte)(seed >> 8), (byte)(seed >> 16))).AsTask();
    }

    static uint Crc32(byte[] data)
    {
        uint crc = 0xFFFFFFFF;
        foreach (byte d in data)
        {
            crc ^= d;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
        }
        return ~crc;
    }

    static byte[] Png(int w, int h, byte r, byte g, byte b)
    {
        var raw = new MemoryStream();
        for (int y = 0; y < h; y++)
        {
            raw.WriteByte(0);
            for (int x = 0; x < w; x++) { raw.WriteByte(r); raw.WriteByte(g); raw.WriteByte(b); }
        }
        var png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        void Chunk(string type, byte[] data)
        {
            var head = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
            png.Write(head);
            var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(body);
            BinaryPrimitives.WriteUInt32BigEndian(head, Crc32(body));
            png.Write(head);
        }
        var ihdr = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
        BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
        ihdr[8] = 8; ihdr[9] = 2;
        Chunk("IHDR", ihdr);
        var zipped = new MemoryStream();
        using (var z = new ZLibStream(zipped, CompressionLevel.Fastest)) raw.WriteTo(z);
        Chunk("IDAT", zipped.ToArray());
        Chunk("IEND", Array.Empty<byte>());
        return png.ToArray();
    }
}
