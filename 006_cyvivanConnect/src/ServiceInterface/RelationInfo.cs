namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Links a searched person id to a related person id.
    /// </summary>
    public class RelationInfo
    {
        /// <summary>
        /// Person id used to find the person that is related with another person.
        /// </summary>
        public string SearchCandidateId { get; set; }

        /// <summary>
        /// Person that is related with the person identified with the <see cref="SearchCandidateId"/>.
        /// </summary>
        public string OtherPersonId { get; set; }
    }
}
