/*
 * Runs a series of independent round-trip checks against the crypto library and logs each outcome.
 * Main builds configuration and hands it to the logging setup. It then pushes one sample JSON text
 * through compression, compression plus encryption, and string encryption, and repeats the string
 * check with a shorter text. Finally it packs two in-memory files into an encrypted archive,
 * unpacks it, and compares names and bytes by position using AreEqual. Each stage has its own try
 * block, so a failure is logged and the next stage still runs.
 */
using Obrolia.Tools.Crypto;
using Obrolia.Tools.Crypto.Interfaces;
using Obrolia.Tools.Log;
using Microsoft.Extensions.Configuration;
using Serilog;
using System.Runtime;
using System.Text;
using System.Text.Json;

namespace Obrolia.My.Crypto.tester;

/// <summary>
/// Tester program for obrolia tools crypto
/// </summary>
public class Program
{
    public static IServiceProvider Provider { get; private set; }
    public static IConfigurationRoot Config { get; set; }

    public static void Main(string[] args)
    {
        var baseAppSettingsFilePath = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var baseDevelopmentSettingsFilePath = Path.Combine(AppContext.BaseDirectory, "appsettings.Development.json");

        // Sources are read in order and a later source overrides an earlier one with the same key,
        // so environment variables win over every JSON file; each file is required, so a missing
        // one makes Build throw.
        Config = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile(baseAppSettingsFilePath, optional: false) // Load base settings
            .AddJsonFile(baseDevelopmentSettingsFilePath, optional: false)
            .AddJsonFile("serilog.root.json", optional: false, reloadOnChange: false)
            .AddJsonFile("serilog.filter.debug.json", optional: false, reloadOnChange: false)
            .AddJsonFile("serilog.filter.error.json", optional: false, reloadOnChange: false)
            .AddJsonFile("serilog.filter.specific.json", optional: false, reloadOnChange: false)
            .AddEnvironmentVariables() // Enable overriding with environment variables
            .Build();

        // Receives the built Config, so it has to come after Build.
        Kernel.SetupLogging(Config, "./log", "tester", "SpecificClass");
        new Obrolia.My.Crypto.Tester.SpecificClass().DoAction();
        // This decoding is outside any try block, so the sample key must stay valid base64 (a
        // 32-byte AES-256 key); otherwise FormatException ends Main before any stage runs.
        var keyBytes = Convert.FromBase64String("rw9+30X9w60N5Ae4UC1wK2RPjhHyv2uyZqlenvEtkv0=");
        var ivBytes = Convert.FromBase64String("AQIDBAUGBwgJCgsMDQ4PEA==");
        var inputText = "{\n  \"port\": null,\n  \"ean\": \"sampledevice-9999\",\n  \"hash\": \"\",\n  \"lastApiCall\": \"0001-01-01T00:00:00\",\n  \"services\": [],\n  \"purchases\": [],\n  \"geoLocation\": null,\n  \"crmInfo\": null,\n  \"alert\": false,\n  \"name\": null,\n  \"dns\": {\n    \"internalIP\": \"0.0.0.0\",\n    \"ip\": \"\",\n    \"iPv6\": \"\",\n    \"name\": null,\n    \"port\": \"0\",\n    \"dnsName\": null,\n    \"ean\": \"sampledevice-9999\",\n    \"hash\": null,\n    \"reserved\": false,\n    \"confirmed\": false,\n    \"deviceId\": 0,\n    \"id\": 1\n  },\n  \"id\": 1\n}";
        Log.Logger.Debug($"IV Length: {ivBytes.Length}");
        // Encoded once as UTF-8 and reused by both byte-level stages.
        var inputBytes = Encoding.UTF8.GetBytes (inputText);
        try
        {
            Log.Logger.Debug("input: {inputText}", inputText);
            var compressor = new Compressor ();
            var compressedInput = compressor.Compress (inputBytes);
            var outputBytes = compressor.Decompress(compressedInput);
            Log.Logger.Debug("output: {uncyphered} ", Encoding.UTF8.GetString(outputBytes));
        }
        catch (Exception e)
        {
            Log.Logger.Error("error {message}", e.Message);
        }
        // Order matters here: decrypt must undo encrypt before Decompress sees the data, mirroring
        // the compress-then-encrypt order, and Decrypt gets the same key, IV and trailing argument
        // as Encrypt.
        try
        {
            Log.Logger.Debug("input: {inputText}", inputText);
            var compressor = new Compressor();
            var compressedInput = compressor.Compress(inputBytes);
            var cipher = new Cypher();
            var encryptedInput = cipher.Encrypt(compressedInput,keyBytes,ivBytes,8);
            var decryptedOutput = cipher.Decrypt(encryptedInput,keyBytes,ivBytes,8);
            var outputBytes = compressor.Decompress(decryptedOutput);
            
            Log.Logger.Debug("output: {uncyphered} ", Encoding.UTF8.GetString(outputBytes));
        }
        catch (Exception e)
        {
            Log.Logger.Error("error {message}", e.Message);
        }
        Log.Logger.Debug("-------------------------------------------");

        // The string overloads take key and IV as base64 text rather than decoded bytes; the same
        // two strings also initialize the archive stage.
        var key64Encrypt = "rw9+30X9w60N5Ae4UC1wK2RPjhHyv2uyZqlenvEtkv0=";
        var iv64Encrypt = "AQIDBAUGBwgJCgsMDQ4PEA==";
        // Logs the character count of the base64 string, which differs from the decoded byte count
        // logged before the first stage.
        Log.Logger.Debug($"IV Length: {iv64Encrypt.Length}");
        try
        {
            Log.Logger.Debug("input {inputText}", inputText);
            var cipher = new Cypher ();
            var encryptedText = cipher.Encrypt(inputText, key64Encrypt, iv64Encrypt);
            var uncyphered = cipher.Decrypt(encryptedText, key64Encrypt, iv64Encrypt);
            Log.Logger.Debug("output : {uncyphered}", uncyphered);
        }
        catch (Exception e)
        {
            Log.Logger.Error("error {message}", e.Message);
        }
        Log.Logger.Debug("-------------------------------------------");
        Log.Logger.Debug($"IV Length: {iv64Encrypt.Length}");
        try
        {
            var inputText2 = "{ \"device\": \"obrolia\", \"id\": 42, \"status\": \"active\" }";
            Log.Logger.Debug("input {inputText}", inputText2);
            var cipher = new Cypher ();
            var encryptedText = cipher.Encrypt(inputText2, key64Encrypt, iv64Encrypt);
            var uncyphered = cipher.Decrypt(encryptedText, key64Encrypt, iv64Encrypt);
            Log.Logger.Debug("output : {uncyphered}", uncyphered);
        }
        catch (Exception e)
        {
            Log.Logger.Error("error {message}", e.Message);
        }
        // Declared outside the try because they are passed by ref, which requires them to be
        // definitely assigned, here to null.
        byte[]? outZip = null;
        List<(string FileName, byte[] Content)>? fileDataOut = null;
        try
        {
            Log.Logger.Debug("-------------------------------------------");
            Log.Logger.Debug("Starting in-memory file zip+encrypt demo...");

            // 1) Build a few sample files entirely in memory
            string nameA = "alpha.txt";
            byte[] contentA = Encoding.UTF8.GetBytes("Hello from alpha!");

            string nameB = "folder/beta.json";
            byte[] contentB = Encoding.UTF8.GetBytes("{\"beta\":true,\"n\":42}");

            var inputFiles = new List<(string FileName, byte[] Content)>
            {
                (nameA, contentA),
                (nameB, contentB)
            };

            // 2) Zip & encrypt in memory
            var compressCypher = new FileCompressorEncryptor ();
            // Both sides get the same key and IV before any call, since the restore side must
            // match the pack side for the archive to decrypt.
            compressCypher.Init (key64Encrypt, iv64Encrypt);
            var decompressDecypher = new FileDecompressorDecryptor();
            decompressDecypher.Init (key64Encrypt, iv64Encrypt);
            // The encrypted archive comes back through the ref parameter; the size log below
            // treats a null result as 0 bytes.
            compressCypher.CompressAndEncryptFiles(
                new Cypher(),
                inputFiles,
                ref outZip);

            Log.Logger.Debug("Encrypted ZIP size (bytes): {size}", outZip?.Length ?? 0);

            // 3) Decrypt & unzip in memory
            decompressDecypher.DecryptAndDecompressFiles(
                new Cypher(),
                outZip,
                ref fileDataOut);

            // 4) Compare basic equality (names + bytes)
            bool sameCount = fileDataOut.Count == inputFiles.Count;
            Log.Logger.Debug("file count matches: {sameCount} (expected {expected}, got {got})",
                sameCount, inputFiles.Count, fileDataOut.Count);

            bool allMatch = sameCount;
            // A count mismatch skips the per-file loop and marks the run failed directly.
            if (sameCount)
            {
                // Compares by index, so the restored list must keep input order: index 0 must be
                // alpha.txt and index 1 folder/beta.json, with names compared ordinally and
                // case-sensitively.
                for (int i = 0; i < inputFiles.Count; i++)
                {
                    var nameEq = string.Equals(inputFiles[i].FileName, fileDataOut[i].FileName, StringComparison.Ordinal);
                    var bytesEq = AreEqual(inputFiles[i].Content, fileDataOut[i].Content);
                    Log.Logger.Debug("File[{i}] Name equal: {namesEqual} | Bytes equal: {bytesEqual} | Name={name}",
                        i, nameEq, bytesEq, inputFiles[i].FileName);
                    // Keeps looping after a mismatch so every file's result is logged.
                    if (!nameEq || !bytesEq) allMatch = false;
                }
            }
            else
            {
                allMatch = false;
            }

            if (allMatch)
                Log.Logger.Debug("In-memory zip/encrypt/decrypt/unzip : SUCCESS");
            else
                Log.Logger.Error("In-memory zip/encrypt/decrypt/unzip : FAILED");
        }
        catch (Exception e)
        {
            // Catches anything from the archive stage, including a null fileDataOut reaching the
            // count check, and logs only the message.
            Log.Logger.Error("zip/encrypt demo error {message}", e.Message);
        }
    }

    /// <summary>
    /// Returns true for the same reference, including two nulls, and false if just one is null or
    /// the lengths differ; otherwise it compares byte by byte, so {1,2} against {1,3} returns false
    /// at index 1.
    /// </summary>
    static bool AreEqual(byte[] a, byte[] b)
    {
        if (ReferenceEquals(a, b)) return true;
        if (a is null || b is null) return false;
        if (a.Length != b.Length) return false;

        for (int i = 0; i < a.Length; i++)
            if (a[i] != b[i]) return false;
        return true;
    }
}
