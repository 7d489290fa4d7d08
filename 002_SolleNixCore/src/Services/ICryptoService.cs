/*
 * ICryptoService is a string encryption contract: a master key is set, then text is encrypted or
 * decrypted.
 */
namespace SolleNix.Core.Services;

public interface ICryptoService
{
    void SetMasterKey(string masterKey);
    string Encrypt(string plainText);
    string Decrypt(string cipherText);
}
