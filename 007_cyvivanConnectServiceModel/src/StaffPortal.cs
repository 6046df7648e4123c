/*
 * Staff-portal operations: creating a person, and paged free-text searches over courses and
 * persons. Each search request implements IPageableRequest through nullable PageSize and
 * PageNumber and is answered by a PagedResponse of CourseDetails or Person. The person search adds
 * first name, last name and postal code fields next to the global search string.
 */
#region

using System;
using System.Runtime.Serialization;
using ServiceStack;
using cyvivan.Courses;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    /// <summary>
    /// The whole Person object is the only payload; it is not split into separate fields.
    /// </summary>
    [Api("Create person (used in staff portal)")]
    [Route("/staff/persons/create")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class CreatePerson : AuthenticatedRequest<CreatePersonResponse>
    {
        [DataMember]
        [ApiMember(Name = "Person", IsRequired = true, Description="Person to create", DataType = "Person")]
        public Person Person { get; set; }
    }
    
    [DataContract]
    public class CreatePersonResponse : ResponseBase
    {
        [DataMember]
        [ApiMember(Name = "PersonId", IsRequired = true, Description = "Id of created person", DataType = "GlobalId")]
        public Person Person { get; set; }
    }
    
    [Api("Search for courses (used in staff portal)")]
    [Route("/staff/courses/search")]
    [DataContract]
    [MqRequest(Typecast.Etc)]
    public class SearchCourses : AuthenticatedRequest<SearchCoursesResponse>, IPageableRequest
    {
        [DataMember]
        [ApiMember(Name = "SearchString", IsRequired = true, Description = "Global search string", DataType = "string")]
        public String SearchString { get; set; }
        
        /// <summary>
        /// PageSize and PageNumber are nullable, so an omitted value arrives as null. IsRequired in
        /// ApiMember only shapes the published metadata and does not enforce presence.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "PageSize", IsRequired = true, Description = "Page size", DataType = "int")]
        public Int32? PageSize { get; set; }
        
        [DataMember]
        [ApiMember(Name = "PageNumber", IsRequired = true, Description = "Page number", DataType = "int")]
        public Int32? PageNumber { get; set; }
    }
    
    /// <summary>
    /// Adds nothing to PagedResponse&lt;CourseDetails&gt;; it gives the search request a distinct
    /// response type to name.
    /// </summary>
    [DataContract]
    public class SearchCoursesResponse : PagedResponse<CourseDetails>
    {
    }
    
    [Api("Search for persons (used in staff portal)")]
    [Route("/staff/persons/search")]
    [DataContract]
    [MqRequest(Typecast.Etc)]
    public class SearchPersons : AuthenticatedRequest<SearchPersonsResponse>, IPageableRequest
    {
        [DataMember]
        [ApiMember(Name = "SearchString", IsRequired = true, Description = "Global search string", DataType = "string")]
        public String SearchString { get; set; }
        
        /// <summary>
        /// FirstName, LastName and PostalCode are separate fields beside SearchString. All are
        /// plain strings, so any of them may be left null.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "FirstName", IsRequired = true, Description = "First name", DataType = "string")]
        public String FirstName { get; set; }
        
        [DataMember]
        [ApiMember(Name = "LastName", IsRequired = true, Description = "Last name", DataType = "string")]
        public String LastName { get; set; }
        
        [DataMember]
        [ApiMember(Name = "PostalCode", IsRequired = true, Description = "Postal code", DataType = "string")]
        public String PostalCode { get; set; }
        
        [DataMember]
        [ApiMember(Name = "PageSize", IsRequired = true, Description = "Page size", DataType = "int")]
        public Int32? PageSize { get; set; }
        
        [DataMember]
        [ApiMember(Name = "PageNumber", IsRequired = true, Description = "Page number", DataType = "int")]
        public Int32? PageNumber { get; set; }
    }
    
    /// <summary>
    /// Like SearchCoursesResponse, this is only a named closed form of PagedResponse, here over
    /// Person.
    /// </summary>
    [DataContract]
    public class SearchPersonsResponse : PagedResponse<Person>
    {
    }
}
