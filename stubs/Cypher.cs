/*
 * Replacement of outside code: a small working Obrolia.Tools.Crypto.Cypher, AES in CFB mode from
 * System.Security.Cryptography, with only the members the tester calls.
 */
using System.Security.Cryptography;
using System.Text;
using Obrolia.Tools.Crypto.Interfaces;

namespace Obrolia.Tools.Crypto;

/// <summary>
/// AES-CFB over bytes, and over text with key and IV given as base64.
/// </summary>
public class Cypher : ICypher
{
    private const int TextFeedbackBits = 8;

    public byte[] Encrypt(byte[] data, byte[] key, byte[] iv, int feedbackBits)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        return aes.EncryptCfb(data, iv, PaddingMode.PKCS7, feedbackBits);
    }

    public byte[] Decrypt(byte[] data, byte[] key, byte[] iv, int feedbackBits)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        return aes.DecryptCfb(data, iv, PaddingMode.PKCS7, feedbackBits);
    }

    /// <summary>Encrypts UTF-8 text and returns the cypher text as base64.</summary>
    public string Encrypt(string text, string key64, string iv64) =>
        Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(text), Convert.FromBase64String(key64), Convert.FromBase64String(iv64), TextFeedbackBits));

    /// <summary>Decrypts base64 cypher text back to the UTF-8 text.</summary>
    public string Decrypt(string text64, string key64, string iv64) =>
        Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(text64), Convert.FromBase64String(key64), Convert.FromBase64String(iv64), TextFeedbackBits));
}
