/*
 * Declares storage for mail templates, mail variables and mail files, mostly read per culture.
 * Most culture parameters default to "de-DE", but GetAllTemplates needs the culture passed
 * explicitly. Template and variable writes take a DbChangeAction that defaults to update, while
 * deletions take only a name.
 */
using System.Collections.Generic;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public interface IMailTemplateRepository
    {
        List<EmailTemplate> GetAllTemplates(string culture);
        EmailTemplate GetTemplate(string templateName, string culture = "de-DE");
        void PutFile(string fileName, string content, string culture = "de-DE");
        void SetMailTemplate(EmailTemplate template, DbChangeAction dbChangeAction = DbChangeAction.update);
        List<MailVariable> GetAllVariables(string culture = "de-DE");
        void SetMailVariable(MailVariable variable, DbChangeAction dbChangeAction = DbChangeAction.update);
        /// <summary>
        /// Returns the raw content as a string, while GetRawTemplate returns an EmailTemplate.
        /// </summary>
        string GetRawContent(string templateName, string culture = "de-DE");
        EmailTemplate GetRawTemplate(string templateName, string culture = "de-DE");
        void DeleteMailVariable(string variableName);
        void DeleteMailTemplate(string templateName);
        List<string> GetAllMailFiles();
        /// <summary>
        /// Export returns a list of strings for the named template.
        /// </summary>
        List<string> Export(string templateName);
        void DeleteMailFile(string fileName);


    }
}
