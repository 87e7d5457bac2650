// Stand-in for the Blowfish cipher class that EagleTcp calls: Blowfish in ECB mode over
// BouncyCastle.Cryptography's BlowfishEngine, the data zero-padded to whole 8-byte blocks
// (EagleTcp sends the unpadded length and trims the zeros after decrypting).
using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace DalteVik.Catapult
{
    public class Blowfish
    {
        private readonly byte[] _key;

        public Blowfish(byte[] key)
        {
            _key = key;
        }

        public byte[] EncryptAsBytes(byte[] value)
        {
            return Process(true, value);
        }

        public byte[] DecryptAsBytes(byte[] value)
        {
            return Process(false, value);
        }

        private byte[] Process(bool encrypt, byte[] value)
        {
            BlowfishEngine engine = new BlowfishEngine();
            engine.Init(encrypt, new KeyParameter(_key));
            byte[] data = new byte[8 * ((value.Length + 7) / 8)];
            Array.Copy(value, data, value.Length);
            for (int offset = 0; offset < data.Length; offset += 8)
                engine.ProcessBlock(data, offset, data, offset);
            return data;
        }
    }
}
