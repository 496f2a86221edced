/*
 * Wraps Windows DPAPI (ProtectedData) with a fixed extra entropy and CurrentUser scope, and adds
 * SHA-512 hashing, PBKDF2 key derivation and a reversible XOR encoding. The string overloads turn
 * text into bytes with UTF-16 (Encoding.Unicode) and carry binary results as Base64. Both decrypt
 * methods catch every failure and return null, so callers must check for null. Because the scope
 * is CurrentUser, data protected under one Windows account cannot be unprotected under another.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.ActiveHealth.Commons.Security
{
    public class CryptoUtils
    {
        /// <summary>
        /// This value is computed once, when the type is first used. Protect and Unprotect must get
        /// identical entropy, so changing the string or the Replace chain makes all previously
        /// stored data unreadable.
        /// </summary>
        static byte[] entropy = Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER".Replace('a', 'e').Replace('s', 'z').Replace('c', 'k'));

        public static String EncryptString(String input)
        {
            return Convert.ToBase64String(ProtectedData.Protect(
                 Encoding.Unicode.GetBytes(input), entropy, DataProtectionScope.CurrentUser));
        }

        public static byte[] EncryptBytes(byte[] input)
        {
            return ProtectedData.Protect(input, entropy, DataProtectionScope.CurrentUser);
        }

        public static String DecryptString(String encryptedData)
        {
            try
            {
                // Malformed Base64, data protected by another user, or different entropy all end
                // up in the catch below as a null result.
                byte[] decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    entropy,
                    DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(decryptedData);
            }
            catch
            {
                return null;
            }
        }

        public static byte[] DecryptBytes(byte[] encryptedData)
        {
            try
            {
                return ProtectedData.Unprotect(
                    encryptedData,
                    entropy,
                    DataProtectionScope.CurrentUser);
            }
            catch
            {
                return null;
            }
        }

        public static String HashWithSha512(String data)
        {
            // SHA-512 gives 64 bytes, which is 88 Base64 characters. This overload hashes the
            // UTF-16 bytes, so the same text hashed as UTF-8 would give a different value.
            using (SHA512 hash = new SHA512Managed())
            {
                return Convert.ToBase64String(hash.ComputeHash(Encoding.Unicode.GetBytes(data)));
            }
        }

        public static String HashWithSha512(byte[] data)
        {
            using (SHA512 hash = new SHA512Managed())
            {
                return Convert.ToBase64String(hash.ComputeHash(data));
            }
        }

        public static string SecurePasswordHash(string password, byte[] salt, int work)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, work))
            {
                // With this constructor .NET Framework uses HMAC-SHA1, which yields 20 bytes per
                // block. Asking for 2048 bytes therefore runs 103 blocks of `work` iterations
                // each, and the result is 2732 Base64 characters.
                return Convert.ToBase64String(pbkdf2.GetBytes(2048));
            }
        }

        public static string EncryptWithXor(string text, string key)
        {
            List<uint> bytes = new List<uint>();

            for (int i = 0; i < text.Length; i++)
            {
                // Each UTF-16 code unit is XORed with the key character at the same position, and
                // the key wraps around. For example, text "A" (65) with key "B" (66) gives "3".
                // The key must be non-empty, because an empty key makes the modulo divide by zero.
                bytes.Add(((uint)text[i]) ^ (uint)key[i % key.Length]);
            }

            return String.Join(":", bytes);
        }

        public static string DecryptWithXor(string text, string key)
        {
            // This reverses EncryptWithXor when given the same key: "3" XOR 'B' (66) is 65, which
            // gives back "A". Every colon-separated part must parse as an unsigned integer,
            // otherwise uint.Parse throws.
            List<uint> bytes = new List<uint>(text.Split(':').ToList().ConvertAll(s => uint.Parse(s)));
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < bytes.Count; i++)
            {
                result.Append((char)(bytes[i] ^ key[i % key.Length]));
            }

            return result.ToString();
        }
    }
}
