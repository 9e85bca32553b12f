/*
 * Wraps a .NET SymmetricAlgorithm with a fixed key and IV so callers can encrypt or decrypt byte
 * arrays, or UTF-8 strings carried as Base64 text. The key and IV either arrive as validated byte
 * arrays or are derived from one string. In that case the string's UTF-8 bytes are cut or
 * zero-padded to the nearest legal key size and to the block size. Each Encrypt and Decrypt call
 * builds a fresh transform from the stored algorithm, key and IV, and runs the whole input through
 * one TransformFinalBlock, so no cipher state carries over between calls.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace FilterWebPart.Licensing
{
    public class CryptoProvider
    {
        private readonly SymmetricAlgorithm algorithm;
        private readonly byte[] rgbKey;
        private readonly byte[] rgbIV;

        public CryptoProvider(SymmetricAlgorithm algorithm, byte[] rgbKey, byte[] rgbIV)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm");
            }

            if (rgbKey == null)
            {
                throw new ArgumentNullException("rgbKey");
            }

            if (rgbIV == null)
            {
                throw new ArgumentNullException("rgbIV");
            }

            // Sizes are compared in bits against the algorithm's LegalKeySizes; a DES key, for
            // example, must be exactly 8 bytes.
            if (!IsKeySizeCorrect(algorithm, rgbKey))
            {
                throw new ArgumentException("Bad key size.", "rgbKey");
            }

            // The IV length is checked against LegalBlockSizes rather than LegalKeySizes, because
            // the IV is one cipher block long.
            if (!IsIVSizeCorrect(algorithm, rgbIV))
            {
                throw new ArgumentException("Bad initialization vector size.", "rgbIV");
            }

            this.algorithm = algorithm;
            this.rgbKey = rgbKey;
            this.rgbIV = rgbIV;
        }

        /// <summary>
        /// Derives both key and IV from the same string. Example with DES and key "abc": 3 UTF-8
        /// bytes give 24 bits, and the nearest legal key size is 64. The key is therefore the bytes
        /// of "abc" followed by five zero bytes, and with a 64-bit block the IV is those same eight
        /// bytes.
        /// </summary>
        public CryptoProvider(SymmetricAlgorithm algorithm, string key)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm");
            }

            if (key == null)
            {
                throw new ArgumentNullException("Key");
            }

            var keyBytesCount = Encoding.UTF8.GetBytes(key).Length;
            var keyLen = GetSuitableKeyLenght(algorithm.LegalKeySizes, keyBytesCount * 8);
            this.rgbKey = PrepareBlock(keyLen, key);
            var blockSize = algorithm.BlockSize;
            this.rgbIV = PrepareBlock(blockSize, key);
            this.algorithm = algorithm;
        }

        public byte[] Encrypt(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            using (ICryptoTransform cryptoTransform = this.algorithm.CreateEncryptor(this.rgbKey, this.rgbIV))
            {
                // With padding enabled (PKCS7 by default), the output is rounded up to whole
                // blocks, so it can be longer than the input.
                return cryptoTransform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public string Encrypt(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            var dataBytes = Encoding.UTF8.GetBytes(data);

            // Base64 turns the ciphertext into storable text; Decrypt(string) reverses this before
            // decrypting.
            return Convert.ToBase64String(Encrypt(dataBytes));
        }

        public byte[] Decrypt(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Empty input short-circuits to an empty array without creating a decryptor.
            if (data.Length == 0)
            {
                return new byte[0];
            }

            using (ICryptoTransform cryptoTransform = this.algorithm.CreateDecryptor(this.rgbKey, this.rgbIV))
            {
                // A wrong key or IV, or altered data, can surface here as a CryptographicException
                // raised while the padding is removed.
                return cryptoTransform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public string Decrypt(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // An empty string decrypts to an empty string without any Base64 decoding.
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }

            // The input must be Base64 text such as Encrypt(string) produces; other text throws
            // FormatException here.
            var dataBytes = Convert.FromBase64String(data);

            // The bytes are read back as UTF-8, which matches Encrypt(string).
            return Encoding.UTF8.GetString(Decrypt(dataBytes));
        }

        private bool IsKeySizeCorrect(SymmetricAlgorithm algorithm, byte[] rgbKey)
        {
            int keyLen = rgbKey.Length * 8;
            return CheckKeyLength(keyLen, algorithm.LegalKeySizes);
        }

        /// <summary>
        /// Returns true when bitCount fits any KeySizes entry: it must lie within MinSize..MaxSize
        /// and, for a nonzero SkipSize, sit on a step counted from MinSize. The local result starts
        /// true and flips to false on the first match, which also stops the loop, so the method
        /// returns its negation. Example: range 128..256 with step 64 accepts 192, since
        /// (192-128)%64 == 0, but rejects 160.
        /// </summary>
        private bool CheckKeyLength(int bitCount, KeySizes[] keySizes)
        {
            var result = true;
            foreach (KeySizes keySize in keySizes)
            {
                if (bitCount >= keySize.MinSize && bitCount <= keySize.MaxSize)
                {
                    if (keySize.SkipSize != 0)
                    {
                        if ((bitCount - keySize.MinSize) % keySize.SkipSize == 0)
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        // A SkipSize of 0 means the range holds a single size, so being inside it
                        // counts as a match.
                        result = false;
                    }
                }
                if (!result)
                {
                    break;
                }
            }

            return !result;
        }

        private bool IsIVSizeCorrect(SymmetricAlgorithm algorithm, byte[] rgbIV)
        {
            int ivLen = rgbIV.Length * 8;
            return CheckKeyLength(ivLen, algorithm.LegalBlockSizes);
        }

        /// <summary>
        /// Builds a keyLen/8-byte array holding the string's UTF-8 bytes, truncated when longer and
        /// zero-filled when shorter.
        /// </summary>
        private byte[] PrepareBlock(int keyLen, string key)
        {
            var block = new byte[keyLen / 8];
            var keyBytes = Encoding.UTF8.GetBytes(key);
            // Zeroing the block first means any bytes past the end of the key stay zero.
            for (int i = 0; i < block.Length; i++)
            {
                block[i] = 0x00;
            }

            var len = Math.Min(block.Length, keyBytes.Length);
            for (int i = 0; i < len; i++)
            {
                block[i] = keyBytes[i];
            }

            return block;
        }

        /// <summary>
        /// Walks every legal size in each KeySizes range and returns the one closest to keyLen,
        /// with the first size found winning ties. If no range yields a size, keyLen comes back
        /// unchanged. Example: a range of 40..128 with step 8 and keyLen 24 gives 40.
        /// </summary>
        private int GetSuitableKeyLenght(KeySizes[] keySizes, int keyLen)
        {
            var result = keyLen;
            var min = int.MaxValue;
            foreach (var keySize in keySizes)
            {
                for (int i = keySize.MinSize; i <= keySize.MaxSize; i += keySize.SkipSize)
                {
                    if (Math.Abs(i - keyLen) < min)
                    {
                        min = Math.Abs(i - keyLen);
                        result = i;
                    }

                    // With SkipSize 0 the loop step would never advance i, so only MinSize is
                    // tried.
                    if (keySize.SkipSize == 0)
                    {
                        break;
                    }
                }
            }

            return result;
        }
    }
}
