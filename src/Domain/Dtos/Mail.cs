/*
 * Holds a mail report and its SMTP settings, and Send builds one MailMessage from them and
 * delivers it synchronously through SmtpClient. The subject is the prefix followed by the root,
 * the body is always sent as HTML, and the message and the client are both disposed whether Send
 * returns or throws.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// A mail report and the SMTP server it is sent through
    /// </summary>
    public class Mail
    {
        #region Properties

        public string Body { get; set; }

        public string SubjectRoot { get; set; }

        public string SubjectPrefix { get; set; }

        /// <summary>
        /// Recipients, separated by ';'
        /// </summary>
        public string Address { get; set; }

        public string Attachment { get; set; }

        public string AttachmentName { get; set; }

        public string AttachementFormat { get; set; }

        public MailAddress From { get; set; }

        public string Server { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public bool SslEnabled { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Sends the HTML body to every recipient, with the attachment text as a named file
        /// </summary>
        public void Send()
        {
            using (var message = new MailMessage { From = From, Subject = SubjectPrefix + SubjectRoot, Body = Body, IsBodyHtml = true })
            using (var client = new SmtpClient(Server, Port) { EnableSsl = SslEnabled })
            {
                // Blank entries are dropped, so "a@x; ;b@x;" gives two recipients; a null Address
                // throws NullReferenceException here, before anything is sent.
                foreach (var address in Address.Split(';').Select(a => a.Trim()).Where(a => a.Length > 0))
                    message.To.Add(address);

                // The attachment is built from the text itself, encoded as UTF-8, with
                // AttachmentName as its file name and AttachementFormat as its media type.
                if (!string.IsNullOrEmpty(Attachment))
                    message.Attachments.Add(System.Net.Mail.Attachment.CreateAttachmentFromString(Attachment, AttachmentName, Encoding.UTF8, AttachementFormat));

                if (!string.IsNullOrEmpty(Username))
                    client.Credentials = new NetworkCredential(Username, Password);

                client.Send(message);
            }
        }

        #endregion
    }
}
