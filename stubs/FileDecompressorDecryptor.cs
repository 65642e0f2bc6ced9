/*
 * Replacement of outside code: a small working Obrolia.Tools.Crypto.FileDecompressorDecryptor that
 * decrypts an archive from FileCompressorEncryptor and unpacks it, with only the members the tester calls.
 */
using System.IO.Compression;
using Obrolia.Tools.Crypto.Interfaces;

namespace Obrolia.Tools.Crypto;

/// <summary>
/// Decrypts with the key and IV given to Init, then unzips the files in archive order.
/// </summary>
public class FileDecompressorDecryptor
{
    private byte[] key = [];
    private byte[] iv = [];

    public void Init(string key64, string iv64)
    {
        key = Convert.FromBase64String(key64);
        iv = Convert.FromBase64String(iv64);
    }

    public void DecryptAndDecompressFiles(ICypher cypher, byte[]? input, ref List<(string FileName, byte[] Content)>? output)
    {
        using var archive = new ZipArchive(new MemoryStream(cypher.Decrypt(input!, key, iv, 8)), ZipArchiveMode.Read);
        output = [];
        foreach (var entry in archive.Entries)
        {
            using var content = new MemoryStream();
            using (var entryStream = entry.Open())
                entryStream.CopyTo(content);
            output.Add((entry.FullName, content.ToArray()));
        }
    }
}
