using System.ComponentModel;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// A base class for objects whose content can be encrypted and decrypted.
    /// </summary>
    [DataContract]
    public abstract class EncryptedBase : IEncrypted
    {
        [Browsable(false)]
        [DataMember]
        public bool IsEncrypted { get; set; }

        /// <summary>
        /// Implementations must only change fields; the IsEncrypted flag is handled by Encrypt and
        /// Decrypt.
        /// </summary>
        protected abstract void encryptContent();

        protected abstract void decryptContent();

        /// <summary>
        /// Encrypts complete content if not encrypted before.
        /// </summary>
        public virtual void Encrypt()
        {
            // The guard stops double encryption when Encrypt is called twice.
            if (!IsEncrypted)
            {
                encryptContent();
                // Set after encryptContent, so a throw there leaves the flag false.
                IsEncrypted = true;
            }
        }

        /// <summary>
        /// Decrypts complete content if encrypted before.
        /// </summary>
        public virtual void Decrypt()
        {
            // The flag is serialized, so the receiver decrypts only what the sender encrypted.
            if (IsEncrypted)
            {
                decryptContent();
                IsEncrypted = false;
            }

        }

        /// <summary>
        /// Simple helper method to encrypt strings.
        /// </summary>
        /// <param name="input">plain string</param>
        protected string encryptString(string input)
        {
            return EncryptionHelper.EncryptString(input);
        }

        /// <summary>
        /// Simple helper method to decrypt strings.
        /// </summary>
        /// <param name="input">encrypted string</param>
        protected string decryptString(string input)
        {
            return EncryptionHelper.DecryptString(input);
        }
    }
}
