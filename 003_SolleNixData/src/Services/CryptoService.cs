using System.Security.Cryptography;
using System.Text;
using SolleNix.Core.Services;

namespace SolleNix.Data.Services;

/// <summary>
/// AES-256-CBC with a key derived by PBKDF2 from the sign-in password. A cipher text is Base64 of
/// the random IV followed by the encrypted bytes.
/// </summary>
public class CryptoService : ICryptoService
{
    // The key is derived from the password alone, so the salt is fixed and must never change.
    private static readonly byte[] Salt = "SolleNix.CryptoService.v1"u8.ToArray();
    private const int Iterations = 100_000;
    private const int BlockSize = 16;
    private static readonly UTF8Encoding StrictUtf8 = new(false, true);

    private byte[]? _key;

    public void SetMasterKey(string masterKey) =>
        _key = Rfc2898DeriveBytes.Pbkdf2(masterKey, Salt, Iterations, HashAlgorithmName.SHA256, 32);

    public string Encrypt(string plainText)
    {
        byte[] key = RequireKey();
        if (string.IsNullOrEmpty(plainText)) return string.Empty;
        using var aes = Aes.Create();
        aes.Key = key;
        byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
        return Convert.ToBase64String([.. aes.IV, .. cipher]);
    }

    /// <summary>
    /// Text that is not cipher text of the current key (older plaintext rows, column defaults,
    /// data of another key) comes back unchanged.
    /// </summary>
    public string Decrypt(string cipherText)
    {
        byte[] key = RequireKey();
        if (string.IsNullOrEmpty(cipherText)) return cipherText;
        try
        {
            byte[] data = Convert.FromBase64String(cipherText);
            if (data.Length < 2 * BlockSize || data.Length % BlockSize != 0) return cipherText;
            using var aes = Aes.Create();
            aes.Key = key;
            byte[] plain = aes.DecryptCbc(data.AsSpan(BlockSize), data.AsSpan(0, BlockSize));
            return StrictUtf8.GetString(plain);
        }
        catch (Exception ex) when (ex is FormatException or CryptographicException or DecoderFallbackException)
        {
            return cipherText;
        }
    }

    private byte[] RequireKey() =>
        _key ?? throw new InvalidOperationException("Hlavní klíč není nastaven.");
}
