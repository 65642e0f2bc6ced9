/*
 * Replacement of outside code: a small working Obrolia.Tools.Crypto.Compressor, deflate from
 * System.IO.Compression, with only the members the tester calls.
 */
using System.IO.Compression;

namespace Obrolia.Tools.Crypto;

/// <summary>
/// Compresses bytes; Decompress undoes Compress.
/// </summary>
public class Compressor
{
    public byte[] Compress(byte[] data)
    {
        using var output = new MemoryStream();
        using (var deflate = new DeflateStream(output, CompressionLevel.Optimal))
            deflate.Write(data);
        return output.ToArray();
    }

    public byte[] Decompress(byte[] data)
    {
        using var deflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress);
        using var output = new MemoryStream();
        deflate.CopyTo(output);
        return output.ToArray();
    }
}
