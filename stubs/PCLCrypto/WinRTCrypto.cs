// Stand-in for PCLCrypto: HMAC and hash algorithms handed on to System.Security.Cryptography.
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    /// <summary>
    /// Each enum here has one member, where PCLCrypto lists several algorithms. Any other value
    /// cast in makes OpenAlgorithm throw NotSupportedException.
    /// </summary>
    public enum MacAlgorithm
    {
        HmacSha256
    }

    public enum HashAlgorithm
    {
        Md5
    }

    public static class WinRTCrypto
    {
        public static MacAlgorithmProviderFactory MacAlgorithmProvider { get; } = new MacAlgorithmProviderFactory();

        public static HashAlgorithmProviderFactory HashAlgorithmProvider { get; } = new HashAlgorithmProviderFactory();
    }

    public class MacAlgorithmProviderFactory
    {
        public MacAlgorithmProvider OpenAlgorithm(MacAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case MacAlgorithm.HmacSha256:
                    return new MacAlgorithmProvider(HashAlgorithmName.SHA256);
                default:
                    throw new NotSupportedException(algorithm.ToString());
            }
        }
    }

    public class MacAlgorithmProvider
    {
        readonly HashAlgorithmName name;

        internal MacAlgorithmProvider(HashAlgorithmName name)
        {
            this.name = name;
        }

        public CryptographicHash CreateHash(byte[] keyMaterial) => new CryptographicHash(IncrementalHash.CreateHMAC(name, keyMaterial));
    }

    public class CryptographicHash
    {
        readonly IncrementalHash hash;

        internal CryptographicHash(IncrementalHash hash)
        {
            this.hash = hash;
        }

        public void Append(byte[] data)
        {
            hash.AppendData(data);
        }

        public byte[] GetValueAndReset() => hash.GetHashAndReset();
    }

    public class HashAlgorithmProviderFactory
    {
        public HashAlgorithmProvider OpenAlgorithm(HashAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case HashAlgorithm.Md5:
                    return new HashAlgorithmProvider(HashAlgorithmName.MD5);
                default:
                    throw new NotSupportedException(algorithm.ToString());
            }
        }
    }

    public class HashAlgorithmProvider
    {
        readonly HashAlgorithmName name;

        internal HashAlgorithmProvider(HashAlgorithmName name)
        {
            this.name = name;
        }

        public byte[] HashData(byte[] data)
        {
            using (var hash = IncrementalHash.CreateHash(name))
            {
                hash.AppendData(data);
                return hash.GetHashAndReset();
            }
        }
    }
}
