using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security;
using System.Security.Cryptography;

namespace DalteVik.Helper
{
    public class HashHelper
    {

        /// <summary>
        /// Get MD5 hash of a stream.
        /// </summary>
        /// <param name="input">Stream to hash.</param>
        /// <returns>The hash as a hexadecimal string.</returns>
        public static string GetMd5Hash(Stream input)
        {
            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.

            //start md5 calculation
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(input);

                for (int i = 0; i < hash.Length; i++)
                {
                    sBuilder.Append(hash[i].ToString("x2"));
                }
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Verify a hash against the md5 version of a stream.
        /// </summary>
        /// <param name="input">Stream to hash.</param>
        /// <param name="hash">Expected hash.</param>
        /// <returns>True if the hashes match.</returns>
        public static bool VerifyMd5Hash(Stream input, string hash)
        {
            // Hash the input.
            string hashOfInput = GetMd5Hash(input);

            // Log the hashes.
            EagleLog.Write("Hashhelper HasfOfInput/HashCompare (" + hashOfInput + " / " + hash + ")", EagleLog.LogEntryType.Debug);
            EagleLog.Write("Hashhelper Input Stream = '" + input.ToString() + "'", EagleLog.LogEntryType.Debug);
            
            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
