/*
 * Replacement of outside code: the interface of Obrolia.Tools.Crypto.Interfaces that the tester
 * uses, with only the members it and the file classes call.
 */
namespace Obrolia.Tools.Crypto.Interfaces;

/// <summary>
/// Symmetric cypher over bytes, with key and IV as bytes and the feedback size in bits.
/// </summary>
public interface ICypher
{
    byte[] Encrypt(byte[] data, byte[] key, byte[] iv, int feedbackBits);
    byte[] Decrypt(byte[] data, byte[] key, byte[] iv, int feedbackBits);
}
