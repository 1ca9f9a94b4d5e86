using System;
using System.Security.Cryptography;

namespace Plugin.Galrinor.UserAgents.Legacy.Streaming
{
    /// <summary>
    /// AES-CBC over whole voice datagrams. The key's length picks the VoiceCryptType: 16 bytes
    /// AES128, 32 bytes AES256. Data is padded with zeros to the block size, so a decrypted
    /// datagram keeps those zeros at its end; the receiver trims them.
    /// </summary>
    internal class AesCryptgraphy : IDisposable
    {
        public byte[] Encrypt(byte[] data, byte[] iv, byte[] key)
        {
            lock (_aes)
            {
                _aes.Key = key;
                return _aes.EncryptCbc(data, iv, PaddingMode.Zeros);
            }
        }

        public byte[] Decrypt(byte[] data, byte[] iv, byte[] key)
        {
            lock (_aes)
            {
                _aes.Key = key;
                return _aes.DecryptCbc(data, iv, PaddingMode.Zeros);
            }
        }

        public void Dispose()
        {
            _aes.Dispose();
        }

        private Aes _aes = Aes.Create();
    }
}
