/*
 * Plain enum without data contract attributes; None is value 0, the default.
 */
namespace cyvivan.Connect.ServiceModel
{
    public enum ApproveDocumentAction { None, ConfirmContract, DenyContract, Approve, Rework }
}
