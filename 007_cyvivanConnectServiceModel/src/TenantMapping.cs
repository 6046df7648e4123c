namespace cyvivan.Connect.ServiceModel
{
	using ServiceStack.DataAnnotations;
    using ServiceStack.Model;


	/// <summary>
	/// Ein Ursprungssystem(CYVIVAN)
	/// </summary>
	/// <remarks>
	/// Das Grundlegende Organisationsschema nach dem die Systemkonfiguration getroffen wird.
	/// Genauso wie für den web2 Bereich, bzw. geplante Bereiche im web3.
	/// </remarks>
	// ReSharper disable once UnusedMember.Global
	public class TenantMapping
		: ICloneable<TenantMapping> , IHasAdress
	{
		/// <summary>
		/// All members are strings, so the shallow MemberwiseClone in Clone gives an independent
		/// copy. A mutable reference member added later would be shared between the original and
		/// the clone unless Clone copies it by hand.
		/// </summary>
		public string ClientId { get; set; }

		public string TenantKey { get; set; }

		/// <summary>
		/// Beschreibung (CYVIVAN) Mappingkey....
		/// </summary>
		public string Description { get; set; }

		public string Kind { get; set; }

		public string KindShort { get; set; }

		public string Name { get; set; }

		public string Name2 { get; set; }

		/// <summary>
		/// Straße
		/// </summary>
		public string Street { get; set; }

		/// <summary>
		/// Hausnummer
		/// </summary>
		public string StreetNumber { get; set; }

		/// <summary>
		/// PLZ
		/// </summary>
		public string PostalCode { get; set; }

		/// <summary>
		/// Stadt
		/// </summary>
		public string City { get; set; }

		/// <summary>
		/// Bundesland
		/// </summary>
		public string State { get; set; }

		/// <summary>
		/// Land
		/// </summary>
		public string Country { get; set; }

		public string Phone { get; set; }

		public string Fax { get; set; }

		public string Mail { get; set; }

		public string MailFrom { get; set; }

		public string MailReplyTo { get; set; }

        /// <summary>
        /// The directory properties that follow hold file system paths on the server, such as the
        /// archive folders for sent mails and orders and the base path for documents. They are
        /// plain strings with no check that the folder exists.
        /// </summary>
        public string Homepage { get; set; }

		/// <summary>
		/// Basepath für Dokumentuploads für CYVIVAN-Datenpflege (siehe ConnectIndex.aspx/UploadPage.aspx)
		/// </summary>
		public string OleDir { get; set; }

		/// <summary>
		/// Basepath für Dokumentuploads für Lehrkräfte-Datenpflege (siehe ConnectLehrkraft.aspx)
		/// </summary>
		public string LLDir { get; set; }

		/// <summary>
		/// Verzeichnis in Web2 in dem Versendete Mails als Archivkopie abgelegt werden (z.B. C:\Inetpub\cyvivan.connect\MailArchiv)
		/// </summary>
		public string MailArchiveDirectory { get; set; }

	    /// <summary>
	    /// Verzeichnis in Web2 in dem Anmeldungen als Archivkopie abgelegt werden (C:\Inetpub\cyvivan.connect\OrderArchiv)
	    /// </summary>
	    public string OrderArchiveDirectory { get; set; }

		/// <summary>
		/// Pfad in Web2 für CC-Mail-Attachments
		/// </summary>
		public string AttachmentDirectory { get; set; }

		/// <summary>
		/// Pfad für Speicherung der XML-Anmeldungen (C:\Inetpub\cyvivan.connect\XML)
		/// </summary>
		public string OrderXmlDirectory { get; set; }

		/// <summary>
		/// Globaler Speicherort für Dokumente
		/// </summary>
		public string DocumentsBasePath { get; set; }

		#region ICloneable Members

		/// <summary>
		/// Flache-Kopie erzeugen, alle änderbaren Referenzproperties müßen manuell kopiert werden (Vorkauf)
		/// </summary>
		public TenantMapping Clone()
		{
			// speicher flachkopie
			// sicherstellen dass wir nicht null werden (kann eigentlich nie passieren weil diese klasse so weit flach ist)
			// ReSharper disable once PossibleNullReferenceException
			return MemberwiseClone() as TenantMapping;
		}

		#endregion
	}
}
