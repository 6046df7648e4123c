/*
 * Adds a person, a file path, a file name and a group to what MailContextBase holds.
 */
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
	public class AttachmentGeneralLog : MailContextBase
	{
		public Person Person { get; set; }
		public string FilePath { get; set; }
		public string FileName { get; set; }
		public string Group { get; set; }

		public AttachmentGeneralLog()
		{
		}
	}
}
