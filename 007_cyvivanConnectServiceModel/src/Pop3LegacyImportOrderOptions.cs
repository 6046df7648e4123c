/*
 * Holds the settings for importing orders over POP3, where the overrides of the inherited encrypt
 * and decrypt hooks transform only the password and leave every other setting as entered.
 */
namespace cyvivan.Connect.ServiceModel
{
	public class Pop3LegacyImportOrderOptions : EncryptedBase
	{
		public virtual bool Enabled { get; set; }
		public virtual string Server { get; set; }
		public virtual int Port { get; set; }
		public virtual string User { get; set; }
		public virtual string Password { get; set; }
		public virtual int Timeout { get; set; }
		public virtual bool UseSSL { get; set; }
		public virtual int PollingIntervalMin { get; set; }

		protected override void encryptContent()
		{
			this.Password = encryptString(this.Password);
		}

		/// <summary>
		/// This must stay the exact inverse of encryptContent on the same property.
		/// </summary>
		protected override void decryptContent()
		{
			this.Password = decryptString(this.Password);
		}
	}
}
