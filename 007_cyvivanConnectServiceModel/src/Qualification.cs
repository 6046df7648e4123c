namespace cyvivan.Connect.ServiceModel
{
    using System.Runtime.Serialization;
	using ServiceStack;

	using ServiceStack.DataAnnotations;
	using ServiceStack.Model;
    
    /// <summary>
	/// Eine (zugewiesene) Lehrbefähigung <see cref="Lecturer"/>
	/// </summary>
    [DataContract]
	public class Qualification
		: IHasId<GlobalId>
    {
		/// <summary>
		/// Die Id der Befähigung
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Id", IsRequired = true, Description = "Id", DataType = "string")]
		public GlobalId Id { get; set; }

		/// <summary>
		/// Definition einer Hierarchie, die Id der übergeordneten Ebene kann leer bleiben, ist aber bei "Untergruppen" anzugeben.
		/// Eindämmung der Überschwemmung von Einzelbefähigungen.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "ParentId", IsRequired = true, Description = "Parent id", DataType = "string")]
		public GlobalId ParentId { get; set; }

		/// <summary>
		/// Der Name der Befähigung
		/// </summary>
		[DataMember]
		[ApiMember(Name = "Name", IsRequired = true, Description = "Name", DataType = "string")]
		public string Name { get; set; }
	}

	/// <summary>
	/// Eine (zugewiesene) Lehrbefähigung <see cref="Lecturer"/>
	/// </summary>
	[DataContract]
	public class LecturerQualification
		: Qualification
	{
		/// <summary>
		/// Die Id des Datensatzes, dieser war die Datenbank eindeutig sein.
		/// </summary>
		[DataMember]
		[ApiMember(Name = "LecturerId", IsRequired = true, Description = "Composite id: <lecturer>|<course>", DataType = "string")]
		public string LecturerId { get; set; }
	}
}
