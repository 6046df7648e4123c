/*
 * Declares adding a temporary attachment from a data64 string with an ocr flag, and deleting by
 * id.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface;

public interface IAttachmentService
{
	AttachmentInfo AddTempAttachment(string data64, AttachmentInfo attachment, bool ocr);

	void DeleteTempAttachmentsById(string attachmentId);
}
