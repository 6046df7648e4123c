/*
 * Plain record without serialization attributes for a staff member attached to a course through
 * ICourseReference's CourseId. It holds name, salutation, job type, department, branch, room,
 * contact details, a description and a Public flag.
 */
namespace cyvivan.Connect.ServiceModel
{
    public class CourseStaffer : ICourseReference
    {
        public int Id { get; set; }


        public string ShortCode { get; set; }

        public string CourseId { get; set; }

        public string Salutation { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public StafferJobType JobType { get; set; }
        
        public string Department { get; set; }

        public string Branch { get; set; }

        public string Room { get; set; }

        public string Description { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string Fax { get; set; }
        
        public bool Public { get; set; }
    }
}
