using System.Security.Cryptography;
using System.Text;

namespace Transmission.Manager.Helpers;

/// <summary>
/// AES for the saved server passwords: a fresh IV is put before each cipher text, and both go out as Base64.
/// </summary>
public static class Encryption {
    private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Transmission.Manager.Servers"));

    public static string AESEncrypt(string plainText) {
        using var aes = Aes.Create();
        aes.Key = Key;
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
        return Convert.ToBase64String([.. aes.IV, .. cipher]);
    }

    /// <summary>
    /// An empty text stays empty.
    /// </summary>
    public static string AESDecrypt(string cipherText) {
        if (string.IsNullOrEmpty(cipherText)) {
            return "";
        }
        using var aes = Aes.Create();
        aes.Key = Key;
        var data = Convert.FromBase64String(cipherText);
        return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
    }
}
