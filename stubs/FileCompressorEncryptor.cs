/*
 * Replacement of outside code: a small working Obrolia.Tools.Crypto.FileCompressorEncryptor that
 * packs files into one in-memory zip archive and encrypts it, with only the members the tester calls.
 */
using System.IO.Compression;
using Obrolia.Tools.Crypto.Interfaces;

namespace Obrolia.Tools.Crypto;

/// <summary>
/// Zips files in memory, then encrypts the archive with the key and IV given to Init.
/// </summary>
public class FileCompressorEncryptor
{
    private byte[] key = [];
    private byte[] iv = [];

    public void Init(string key64, string iv64)
    {
        key = Convert.FromBase64String(key64);
        iv = Convert.FromBase64String(iv64);
    }

    public void CompressAndEncryptFiles(ICypher cypher, List<(string FileName, byte[] Content)> files, ref byte[]? output)
    {
        using var archiveStream = new MemoryStream();
        using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Create))
        {
            foreach (var (fileName, content) in files)
            {
                using var entry = archive.CreateEntry(fileName).Open();
                entry.Write(content);
            }
        }
        output = cypher.Encrypt(archiveStream.ToArray(), key, iv, 8);
    }
}
