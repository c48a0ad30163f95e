/*
 * Reads SMTP settings through a UebWrapper and sends mail with a Mail object. GetSmtpConfig
 * fetches the settings, switches Unix hosts to localhost without authentication, sets the password
 * when authentication is on, and normalizes the three address lists. SendMail always uses port 25,
 * no SSL and an empty subject prefix.
 */
using System;
using System.Linq;
using zenmerio.rdr.domain.dtos;
using zenmerio.rdr.ueb;
using zenmerio.rdr.ueb.dtos;

namespace rdrd.Tools
{
    class MailHelper
    {
        protected static void SendMail(string server, string user, string password, string addressTo, string subject, string body, string mail_from, string attachment = "", string attachmentName = "", string attachmentFormat = "")
        {
            if (!mail_from.Contains("@"))
            {
                mail_from += "@localhost.local";
            }
            Mail newMail = new Mail()
            {
                Body = body,
                SubjectRoot = subject,
                Address = addressTo,
                Attachment = attachment,
                AttachmentName = attachmentName,
                AttachementFormat = attachmentFormat,
                From = new System.Net.Mail.MailAddress(mail_from),
                SubjectPrefix = "",
                Server = server,
                Port = 25,
                Username = user,
                Password = password,
                SslEnabled = false
            };

            newMail.Send();
        }

        protected static UEBSmtp GetSmtpConfig()
        {
            using (UebWrapper ueb = GetUEB)
            {
                var smtpSettings = ueb.GetSmtpConfiguration();
                // Null settings are returned unchanged, so callers must check for null before
                // reading any field.
                if (smtpSettings == null) return null;

                // On Unix the configured server is replaced by localhost and authentication is
                // turned off.
                if (Environment.OSVersion.Platform == PlatformID.Unix) // go with localhost for linux hosts
                {
                    smtpSettings.Smtp = "localhost";
                    smtpSettings.Authinfo = false;
                }
                else if (smtpSettings.Authinfo) // go with authinfo 
                {
                    smtpSettings.Password = "PASSWORD_PLACEHOLDER";
                }
                smtpSettings.Bp = FormatMailAddress(smtpSettings.Bp);
                smtpSettings.Failure = FormatMailAddress(smtpSettings.Failure);
                smtpSettings.Schedule = FormatMailAddress(smtpSettings.Schedule);

                return smtpSettings;
            }
        }

        private static string FormatMailAddress(string address)
        {
            // The address is trimmed and each space becomes "; ", so " a@x b@y " becomes "a@x;
            // b@y". Null or empty input gives an empty string.
            return !string.IsNullOrEmpty(address) ? address.Trim().Replace(" ", "; ") : string.Empty;
        }

        /// <summary>
        /// Each get creates a new wrapper, so the caller owns it and must dispose it, as
        /// GetSmtpConfig does with using.
        /// </summary>
        private static UebWrapper GetUEB
        {
            get
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                    return new UebWrapper();

                return new UebWrapper("localhost", 80, "root", "PASSWORD_PLACEHOLDER");
            }
        }
    }
}
