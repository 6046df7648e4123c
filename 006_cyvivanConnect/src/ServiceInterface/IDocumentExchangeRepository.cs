/*
 * Declares document exchange: listing, reading, saving, approving and deleting documents for an
 * owner and context. It also saves lecturer documents and checks for an existing contract.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using ServiceStack;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IDocumentExchangeRepository
    {
        /// <summary>
        /// months defaults to 12 and group defaults to null. The caller passes the user account
        /// roles along with the owner type, the owner id and the context id.
        /// </summary>
        List<DocumentFile> ListDocuments(IOrmLiteDbContext dbContext, OwnerType ownerType, GlobalId ownerId, GlobalId contextId, List<UserAccountRole> userAccountRoles, int months = 12, string group = null);
        DocumentFile GetFirstDocument(IOrmLiteDbContext dbContext, List<GlobalId> documentIds);
        DocumentFile SaveDocument(IOrmLiteDbContext dbContext, UploadDocument request);
        /// <summary>
        /// tmp defaults to false, and tmpPath is always passed.
        /// </summary>
        GlobalId SaveLecturerDocument(IOrmLiteDbContext dbContext, InternalReport report, GlobalId courseId, GlobalId lecturerId, string tmpPath, bool tmp = false);
        CoursePlanningMailResult SaveApproval(IOrmLiteDbContext dbContext, ApproveDocument request);
        /// <summary>
        /// ownerId is a string here, whereas ListDocuments takes the owner id as a GlobalId.
        /// </summary>
        void DeleteDocuments(IOrmLiteDbContext dbContext, List<GlobalId> documentIds, string ownerId);
        string CheckForExistingContract(IOrmLiteDbContext dbContext, InternalReport report, GlobalId courseId, GlobalId lecturerId);
    }
}
