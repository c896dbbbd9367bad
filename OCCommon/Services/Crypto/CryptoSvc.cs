/*
 * Encrypts strings with Windows data protection for the current user, and decrypts them again.
 * Encrypt turns the text into UTF-16 bytes, protects them with a fixed entropy and returns Base64,
 * and Decrypt undoes each step in reverse order. Both methods return an empty string on invalid
 * input or on any exception, so an empty result does not tell failure apart from success.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using OCCommon.Extensions;

namespace OCCommon.Services.Crypto
{
    internal class CryptoSvc : ICryptoSvc
    {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Both Protect and Unprotect get these bytes. Data protected with one entropy value cannot
        /// be unprotected with another, so changing it makes every stored string decrypt to empty.
        /// </summary>
        private static byte[] Entropy = Encoding.Unicode.GetBytes("{ENTROPY-PLACEHOLDER}");

        public CryptoSvc(){}

        public string Encrypt(string input)
        {
            var encryptedString = string.Empty;

            if (!input.IsValid())
            {
                Log.Warn("Unable to Encrypt, input is not valid");
                return encryptedString;
            }
            
            try
            {
                var data = Encoding.Unicode.GetBytes(input);
                var encrypted = ProtectedData.Protect(data, Entropy, DataProtectionScope.CurrentUser);
                encryptedString = Convert.ToBase64String(encrypted);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while Encrypt");
            }

            return encryptedString;
        }

        public string Decrypt(string input)
        {
            var decryptedString = string.Empty;

            if (!input.IsValid())
            {
                Log.Warn("Unable to Decrypt, input is not valid");
                return decryptedString;
            }
            
            try
            {
                // Input that is not Base64 throws FormatException here, which is caught and leaves
                // the result empty.
                var data = Convert.FromBase64String(input);
                // CurrentUser scope means data protected under another Windows account fails here;
                // the exception is caught and the result stays empty.
                var decrypted = ProtectedData.Unprotect(data, Entropy, DataProtectionScope.CurrentUser);
                decryptedString = Encoding.Unicode.GetString(decrypted);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while Decrypt");
            }

            return decryptedString;
        }
    }
}
