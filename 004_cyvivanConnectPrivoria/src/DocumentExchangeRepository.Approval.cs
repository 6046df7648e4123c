using ServiceStack;
using ServiceStack.OrmLite;
using cyvivan.Connect.Privoria.Entities;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Privoria
{
    public partial class DocumentExchangeRepository
    {
        /// <summary>
        /// The lecturer's answer to a document (DAT_DOC): a contract (filed in the contract group) is accepted or sent
        /// back, any other document is confirmed. The answer goes into the document's description; the result tells
        /// whom to mail.
        /// </summary>
        public CoursePlanningMailResult SaveApproval(IOrmLiteDbContext dbContext, ApproveDocument request)
        {
            var record = dbContext.Connection.SingleById<DAT_DOC>(request.DocumentId.ToInt())
                ?? throw new NotFoundException("Dokument wurde nicht unter der DokumentenId " + request.DocumentId.LocalId + " gefunden");

            var result = new CoursePlanningMailResult();
            if (GetDocumentGroup(record.PfadDok, record.Nr) == ReportConstants.TAG_GROUP_FALLBACK
                || request.ActionKind.IsIn(ApproveDocumentAction.Rework, ApproveDocumentAction.DenyContract, ApproveDocumentAction.ConfirmContract))
                HandleContractAction(dbContext, request, result, record);
            else
                HandleApproval(dbContext, request, result, record);

            record.Beschreibung = record.Beschreibung.Truncate(255);
            dbContext.Connection.Update(record);
            return result;
        }
    }
}
