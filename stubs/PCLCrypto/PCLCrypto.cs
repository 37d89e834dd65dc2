// Stands in for PCLCrypto (not served), handing on to System.Security.Cryptography: random bytes, PBKDF2-HMAC-SHA1
// (UTF-8 password), AES-CBC with PKCS7 padding (a zero IV when none is given, as the library does) and SHA-1.
using System.Security.Cryptography;
using System.Text;

namespace PCLCrypto
{
    /// <summary>
    /// Only AES-CBC with PKCS7 padding is listed; the library's enum names many more algorithms.
    /// </summary>
    public enum SymmetricAlgorithm
    {
        AesCbcPkcs7
    }

    /// <summary>
    /// Only SHA-1 is listed; the library's enum also has MD5 and SHA-2 hashes.
    /// </summary>
    public enum HashAlgorithm
    {
        Sha1
    }

    /// <summary>
    /// Empty in this stub, where the library's key reports its size and can export itself.
    /// </summary>
    public interface ICryptographicKey
    {
    }

    public interface ICryptographicBuffer
    {
        byte[] GenerateRandom(int length);
    }

    public interface ISymmetricKeyAlgorithmProviderFactory
    {
        ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm);
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public interface ICryptographicEngine
    {
        byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
        byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null);
    }

    public interface IHashAlgorithmProviderFactory
    {
        IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm);
    }

    public interface IHashAlgorithmProvider
    {
        byte[] HashData(byte[] data);
    }

    public interface IDeriveBytes
    {
        byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes);
    }

    public static class WinRTCrypto
    {
        static readonly NetCrypto Impl = new NetCrypto();

        public static ICryptographicBuffer CryptographicBuffer => Impl;
        public static ISymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider => Impl;
        public static ICryptographicEngine CryptographicEngine => Impl;
        public static IHashAlgorithmProviderFactory HashAlgorithmProvider => Impl;
    }

    public static class NetFxCrypto
    {
        public static IDeriveBytes DeriveBytes { get; } = new NetCrypto();
    }

    class NetCrypto : ICryptographicBuffer, ISymmetricKeyAlgorithmProviderFactory, ISymmetricKeyAlgorithmProvider,
        ICryptographicEngine, IHashAlgorithmProviderFactory, IHashAlgorithmProvider, IDeriveBytes
    {
        sealed class Key : ICryptographicKey
        {
            public byte[] Material;
        }

        public byte[] GenerateRandom(int length) => RandomNumberGenerator.GetBytes(length);

        /// <summary>
        /// The algorithm argument is ignored, and this same object serves whatever is asked.
        /// </summary>
        public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithm algorithm) => this;

        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial) => new Key { Material = (byte[])keyMaterial.Clone() };

        public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = ((Key)key).Material;
                return aes.EncryptCbc(data, iv ?? new byte[aes.BlockSize / 8], PaddingMode.PKCS7);
            }
        }

        public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv = null)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = ((Key)key).Material;
                return aes.DecryptCbc(data, iv ?? new byte[aes.BlockSize / 8], PaddingMode.PKCS7);
            }
        }

        public IHashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm) => this;

        public byte[] HashData(byte[] data) => SHA1.HashData(data);

        public byte[] GetBytes(string password, byte[] salt, int iterations, int countBytes) =>
            Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, iterations, HashAlgorithmName.SHA1, countBytes);
    }
}
