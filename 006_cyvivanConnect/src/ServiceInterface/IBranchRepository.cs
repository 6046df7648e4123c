/*
 * Declares branch-side lookups and actions on lecturers, lecturer contracts and cooperation data.
 * These sit on top of the login operations inherited from IInternalLoginRepository. Each method
 * takes the caller's IOrmLiteDbContext.
 */
using System;
using cyvivan.Connect.ServiceModel;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IBranchRepository : IInternalLoginRepository
    {
        /// <summary>
        /// lecturerId is optional and defaults to null, so a search can be made with the two name
        /// strings alone.
        /// </summary>
        List<Lecturer> FindLecturers(IOrmLiteDbContext dbContext, string name, string vorname, int? lecturerId = null);
        void AssignLecturerToCourse(IOrmLiteDbContext dbContext, GlobalId courseId, GlobalId lecturerId);
        Person GetStafferPerson(IOrmLiteDbContext dbContext, GlobalId userAccountId);
        List<LecturerAssignment> GetCourseLecturerContracts(IOrmLiteDbContext dbContext);
        void ReleaseCourseLecturerContracts(IOrmLiteDbContext dbContext, List<int> lecturerAssignmentIds, GlobalId userId);
        void ReviewCourseLecturerContract(IOrmLiteDbContext dbContext, int lecturerAssignmentId, string reason);
        /// <summary>
        /// The result is a nullable DateTime, so callers must handle a null result.
        /// </summary>
        DateTime? GetLastCooperationImportDate(IOrmLiteDbContext dbContext);
        List<CooperationParticipant> GetExportCoopRegistrations(IOrmLiteDbContext dbContext);
    }
}
