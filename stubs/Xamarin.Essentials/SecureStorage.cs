// Stand-in for Xamarin.Essentials' secure storage: each value is kept AES-encrypted in the application-data folder, under a key kept apart from the values as Android's keystore keeps it.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object gate = new object();

        static string Folder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "SecureStorage");

        static string PathOf(string key) => Path.Combine(Folder, Convert.ToBase64String(Encoding.UTF8.GetBytes(key)).Replace('/', '_') + ".bin");

        static byte[] Key()
        {
            var path = Path.Combine(Folder, "keystore", "key");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var random = RandomNumberGenerator.Create())
                {
                    var key = new byte[32];
                    random.GetBytes(key);
                    File.WriteAllBytes(path, key);
                }
            }
            return File.ReadAllBytes(path);
        }

        public static Task<string> GetAsync(string key)
        {
            lock (gate)
            {
                var path = PathOf(key);
                if (!File.Exists(path))
                {
                    return Task.FromResult<string>(null);
                }
                // A file that fails to decrypt throws here, whereas Xamarin.Essentials on Android
                // drops the unreadable entry and returns null.
                var data = File.ReadAllBytes(path);
                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(Key(), data.Take(16).ToArray()))
                {
                    return Task.FromResult(Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16)));
                }
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (gate)
            {
                using (var aes = Aes.Create())
                using (var encryptor = aes.CreateEncryptor(Key(), aes.IV))
                {
                    var plain = Encoding.UTF8.GetBytes(value);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    Directory.CreateDirectory(Folder);
                    File.WriteAllBytes(PathOf(key), aes.IV.Concat(cipher).ToArray());
                }
                return Task.CompletedTask;
            }
        }
    }
}
