/*
 * Checks that CredentialsManager, once Encrypt has run, survives a BinaryFormatter round trip and
 * gives back the user name and the password on Decrypt, and that when the password is never set,
 * neither field comes back.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using IXVEVO.PelnoRex.Zalrilix;
using Xunit;

namespace HPPelnoRexZalrilix.Tests
{
    public class CredentialsManagerTests
    {
        /// <summary>
        /// Serializes and deserializes as CacheManager does, without isolated storage.
        /// </summary>
        private static CredentialsManager RoundTrip(CredentialsManager credentials, out byte[] bytes)
        {
            // The bytes are copied out before the stream is rewound and read back, so a test can
            // search the serialized form for plain text.
            BinaryFormatter formatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, credentials);
                bytes = stream.ToArray();
                stream.Position = 0;
                return (CredentialsManager)formatter.Deserialize(stream);
            }
        }

        [Fact]
        public void EncryptedCredentialsComeBackOnDecrypt()
        {
            CredentialsManager credentials = new CredentialsManager();
            credentials.UserName = "ada@example.org";
            credentials.Password = "analytical engine";
            credentials.Encrypt();

            byte[] bytes;
            CredentialsManager copy = RoundTrip(credentials, out bytes);
            copy.Decrypt();

            Assert.Equal("ada@example.org", copy.UserName);
            Assert.Equal("analytical engine", copy.Password);
            // Reads the raw serialized bytes as UTF-8 and looks for the password in them; a plain
            // string field would show up there.
            Assert.DoesNotContain("analytical engine", Encoding.UTF8.GetString(bytes));
        }

        [Fact]
        public void NothingIsEncryptedWhileAFieldIsEmpty()
        {
            CredentialsManager credentials = new CredentialsManager();
            credentials.UserName = "ada@example.org";
            credentials.Encrypt();

            byte[] bytes;
            CredentialsManager copy = RoundTrip(credentials, out bytes);
            copy.Decrypt();

            // Only the user name was set, yet after Encrypt, the round trip and Decrypt, neither
            // field holds a value.
            Assert.True(string.IsNullOrEmpty(copy.UserName));
            Assert.True(string.IsNullOrEmpty(copy.Password));
        }
    }
}
