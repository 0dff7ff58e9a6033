/*
 * Opens an email draft with recipients, an HTML flag and optional attachment paths that default to
 * null.
 */
using System.Collections.Generic;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IMailSender
    {
        void ShowDraft(string subject, string body, bool html, string[] to, string[] cc, string[] bcc, IEnumerable<string> attachments = null);
    }
}
