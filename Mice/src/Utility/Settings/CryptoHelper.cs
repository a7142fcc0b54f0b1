using Mice.Utility.DataManagement;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Mice.Utility.Settings
{
    /// <summary>
    /// DPAPI wrappers, UTF-16 byte conversion, Base64 and hash helpers shared by the settings
    /// classes.
    /// </summary>
    internal static class CryptoHelper
    {
        static byte[] aditionalEntropy = new byte[10];
        private static byte[] Key = new byte[87];
        private static byte[] IV = new byte[29];

        /// <summary>
        /// Returns null instead of throwing when data cannot be decrypted, for example on another
        /// user or machine. Callers must expect null.
        /// </summary>
        private static byte[] Unprotect(byte[] data, System.Security.Cryptography.DataProtectionScope scope)
        {
            try
            {
                return System.Security.Cryptography.ProtectedData.Unprotect(data, aditionalEntropy, scope);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null on failure. The nested user/machine helpers then pass null into the second
        /// call.
        /// </summary>
        private static byte[] Protect(byte[] data, System.Security.Cryptography.DataProtectionScope scope)
        {
            try
            {
                return System.Security.Cryptography.ProtectedData.Protect(data, aditionalEntropy, scope);
            }
            catch
            {
                return null;
            }
        }

        public static byte[] ProtectUser(byte[] data) => Protect(data, System.Security.Cryptography.DataProtectionScope.CurrentUser);
        /// <summary>
        /// The user layer is inner and the machine layer outer. Decrypting needs both the same
        /// machine and the same user.
        /// </summary>
        public static byte[] ProtectUserMachine(byte[] data) => Protect(Protect(data, System.Security.Cryptography.DataProtectionScope.CurrentUser), System.Security.Cryptography.DataProtectionScope.LocalMachine);
        public static byte[] UnprotectUserMachine(byte[] data) => Unprotect(Unprotect(data, System.Security.Cryptography.DataProtectionScope.LocalMachine), System.Security.Cryptography.DataProtectionScope.CurrentUser);
        public static byte[] UnprotectUser(byte[] data) => Unprotect(data, System.Security.Cryptography.DataProtectionScope.CurrentUser);

        public static byte[] ProtectMachine(byte[] data) => Protect(data, System.Security.Cryptography.DataProtectionScope.LocalMachine);
        public static byte[] UnprotectMachine(byte[] data) => Unprotect(data, System.Security.Cryptography.DataProtectionScope.LocalMachine);

        public static string ProtectUser(string data) => GetString(ProtectUser(GetBytes(data)));
        public static string UnprotectUser(string data) => GetString(UnprotectUser(GetBytes(data)));

        public static string ProtectMachine(string data) => GetString(ProtectMachine(GetBytes(data)));
        /// <summary>
        /// Layers in the same order as the byte overload. Note that the string result holds raw
        /// ciphertext bytes reinterpreted as UTF-16 chars.
        /// </summary>
        public static string ProtectUserMachine(string data) => GetString(ProtectMachine(ProtectUser(GetBytes(data))));
        public static string UnprotectMachine(string data) => GetString(UnprotectMachine(GetBytes(data)));
        /// <summary>
        /// Must peel the machine layer before the user layer, the reverse of ProtectUserMachine.
        /// </summary>
        public static string UnprotectUserMachine(string data) => GetString(UnprotectUser(UnprotectMachine(GetBytes(data))));

        public static string ConvertFromBase64(string value)
        {
            byte[] data = Convert.FromBase64String(value);
            return Encoding.UTF8.GetString(data, 0, data.Length);
        }

        public static string ConvertToBase64(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Convert string to array of bytes
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] GetBytes(string str)
        {
            // Copies the raw UTF-16 code units, 2 bytes per char, with no encoding step. For
            // example, "ab" becomes 4 bytes: 61 00 62 00.
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Convert array of bytes to string
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string GetString(byte[] bytes)
        {
            // An odd trailing byte is dropped from the char count. BlockCopy still copies
            // bytes.Length bytes, so a length of 5 gives 2 chars but copies 5 bytes. A null array
            // throws.
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }

        public static string ComputeSha512Hash(byte[] bytes)
        {
            // Computes a hash from a byte array
            // Hash: needs --> using System.Security.Cryptography;
            using (SHA512 shaM = SHA512.Create())
            {
                byte[] data = shaM.ComputeHash(bytes);
                // Create a new Stringbuilder to collect the bytes
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();
                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                for (int i = 0; i < data.Length; i++)
                {
                    // Two lowercase hex digits per byte. A SHA-512 hash of 64 bytes gives 128
                    // characters.
                    sBuilder.Append(data[i].ToString("x2"));
                }
                // Return the hexadecimal string.
                return sBuilder.ToString();
            }
        }

        public static string ComputeSha256Hash(byte[] bytes)
        {
            // Computes a hash from a byte array
            // Hash: needs --> using System.Security.Cryptography;
            using (SHA256 shaM = SHA256.Create())
            {
                byte[] data = shaM.ComputeHash(bytes);
                // Create a new Stringbuilder to collect the bytes
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();
                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                for (int i = 0; i < data.Length; i++)
                {
                    // 32 bytes give 64 lowercase hex characters.
                    sBuilder.Append(data[i].ToString("x2"));
                }
                // Return the hexadecimal string.
                return sBuilder.ToString();
            }
        }

        public static string ComputeSha1Hash(byte[] bytes)
        {
            // Computes a hash from a byte array
            // Hash: needs --> using System.Security.Cryptography;
            using (SHA1 shaM = SHA1.Create())
            {
                byte[] data = shaM.ComputeHash(bytes);
                // Create a new Stringbuilder to collect the bytes
                // and create a string.
                StringBuilder sBuilder = new StringBuilder();
                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                for (int i = 0; i < data.Length; i++)
                {
                    // 20 bytes give 40 lowercase hex characters.
                    sBuilder.Append(data[i].ToString("x2"));
                }
                // Return the hexadecimal string.
                return sBuilder.ToString();
            }
        }

        /// <summary>
        /// Same algorithm as ComputeSha512Hash but Base64-encoded. 64 bytes give an 88-character
        /// string, so the two results are not comparable.
        /// </summary>
        public static string Checksum(byte[] array)
        {
            string hash;
            using (System.Security.Cryptography.SHA512CryptoServiceProvider SHA512 = new System.Security.Cryptography.SHA512CryptoServiceProvider())
            {
                hash = Convert.ToBase64String(SHA512.ComputeHash(array));
            }
            return hash;
        }

        /// <summary>
        /// Throws for null or empty input. The StreamWriter writes UTF-8.
        /// </summary>
        private static byte[] EncryptStringToBytes(string plainText)
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("IV");
            }

            byte[] encrypted;

            // Create an RijndaelManaged object 
            // with the specified key and IV. 
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for encryption. 
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                        // Read only after the StreamWriter is disposed. Disposing it flushes the
                        // final padded block into msEncrypt.
                        encrypted = msEncrypt.ToArray();
                    }
                }
            }

            // Return the encrypted bytes from the memory stream. 
            return encrypted;

        }

        /// <summary>
        /// Throws for null or empty input. The text is read back using StreamReader's default
        /// encoding detection.
        /// </summary>
        private static string DecryptStringFromBytes(byte[] cipherText)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length == 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("IV");
            }

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            // Create an RijndaelManaged object
            // with the specified key and IV.
            using (RijndaelManaged rijAlg = new RijndaelManaged())
            {
                rijAlg.Key = Key;
                rijAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }

            return plaintext;

        }

    }
}
