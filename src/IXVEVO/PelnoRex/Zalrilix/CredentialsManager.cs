/*
 * Holds a user name and password as plain strings and keeps RC2-encrypted copies of them as byte
 * arrays. Only the encrypted arrays are serialized, because the plain strings are marked
 * NonSerialized. So Encrypt must run before serializing, and Decrypt after deserializing, to carry
 * usable values across. Both directions use the same static key and IV, and crypto failures are
 * turned into empty results instead of exceptions.
 */
using System;
using System.Text;
using System.Windows;
using System.Security.Cryptography;

namespace IXVEVO.PelnoRex.Zalrilix
{
    [Serializable]
    public class CredentialsManager
    {
        #region Public Methods

        public string UserName 
        {
            get { return userName; }
            set { userName = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public void Encrypt()
        {
            // Both values must be non-empty. If either is missing, neither saved array changes, so
            // earlier encrypted values survive.
            if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
            {
                EncryptBlock(userName, ref savedUserName);
                EncryptBlock(password, ref savedPassword);
            }
        }

        private void EncryptBlock(string input, ref byte[] outputBuffer)
        {
            try
            {
                // Create the crypto object
                RC2 RC2_Alg = RC2.Create();

                // Create an encryptor to perform the stream transform.
                ICryptoTransform sseTransform = RC2_Alg.CreateEncryptor(secretKey, IV);

                // Convert into a byte array to be transformed
                Byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(input);

                // Transform the byte array and store the result in the output buffer
                outputBuffer = sseTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            }
            catch
            {
                // A failed transform leaves an empty array, which Decrypt treats as nothing saved
                // and skips.
                outputBuffer = new byte[] { };
            }
        }

        public void Decrypt()
        {
            // An empty saved array, whether the default or the result of a failed encrypt, leaves
            // the current plain value as it is.
            if (savedUserName.Length > 0)
            {
                this.DecryptBlock(savedUserName, ref userName);
            }
            if (savedPassword.Length > 0)
            {
                this.DecryptBlock(savedPassword, ref password);
            }
        }

        private void DecryptBlock(byte[] inputBuffer, ref string output)
        {
            try
            {
                // Create the crypto object
                RC2 RC2_Alg = RC2.Create();

                // Create a decryptor to perform the stream transform.
                ICryptoTransform sseTransform = RC2_Alg.CreateDecryptor(secretKey, IV);

                // Transform the byte array
                Byte[] outputByteArray = sseTransform.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);

                // Convert into a string
                output = System.Text.Encoding.UTF8.GetString(outputByteArray);
            }
            catch
            {
                // A wrong key, corrupt data or bad padding lands here and sets the value to empty.
                output = String.Empty;
            }
        }

        #endregion

        #region Private Members

        // Placeholder key material (8 bytes each).
        private static readonly byte[] secretKey = System.Text.Encoding.ASCII.GetBytes("KEY_HERE");
        private static readonly byte[] IV = System.Text.Encoding.ASCII.GetBytes("IV__HERE");

        /// <summary>
        /// Left out of serialization; only savedUserName and savedPassword are written.
        /// </summary>
        [NonSerialized]
        private string userName = String.Empty;
        private byte[] savedUserName = new byte[0];

        [NonSerialized]
        private string password = String.Empty;
        private byte[] savedPassword = new byte[0];

        #endregion
    }
}
