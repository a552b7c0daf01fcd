using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace DordeVan {
    /// <summary>
    /// Encrypts the stored password and the web-service payloads: AES-CBC with the IV written
    /// before the cipher text, strings as Base64. Uzip takes the first entry of a zip archive.
    /// </summary>
    class CompUncomp {
        private static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("I2 EMMA CompUncomp"));

        public byte[] en(byte[] ba) {
            using Aes aes = Aes.Create();
            aes.Key = key;
            return [.. aes.IV, .. aes.EncryptCbc(ba, aes.IV)];
        }

        public byte[] decryptByteArray(byte[] ba) {
            using Aes aes = Aes.Create();
            aes.Key = key;
            return aes.DecryptCbc(ba.AsSpan(16), ba.AsSpan(0, 16));
        }

        public string en(string s) {
            return Convert.ToBase64String(en(Encoding.UTF8.GetBytes(s)));
        }

        public string de(string s) {
            try {
                return Encoding.UTF8.GetString(decryptByteArray(Convert.FromBase64String(s)));
            } catch (Exception) {
                // "" and any text that en did not make come back as they are.
                return s;
            }
        }

        public byte[] Uzip(byte[] ba) {
            using ZipArchive zip = new(new MemoryStream(ba));
            using Stream entry = zip.Entries[0].Open();
            MemoryStream ms = new();
            entry.CopyTo(ms);
            return ms.ToArray();
        }
    }
}
