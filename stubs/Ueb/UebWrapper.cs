// Stand-in for the UEB appliance client, which is not served here. It answers from this host and
// from appSettings; its licence check always refuses.
using System;
using System.Configuration;
using System.Net;
using zenmerio.rdr.ueb.dtos;

namespace zenmerio.rdr.ueb
{
    public class UebWrapper : IDisposable
    {
        public UebWrapper()
        {
        }

        public UebWrapper(string host, int port, string user, string password)
        {
        }

        /// <summary>
        /// No licence can be had from this stand-in
        /// </summary>
        public bool CheckRdrLicense()
        {
            return false;
        }

        /// <summary>
        /// The SMTP settings from appSettings "ueb.smtp.*", null when ueb.smtp.Smtp is unset
        /// </summary>
        public UEBSmtp GetSmtpConfiguration()
        {
            var settings = ConfigurationManager.AppSettings;
            if (string.IsNullOrEmpty(settings["ueb.smtp.Smtp"]))
                return null;

            bool.TryParse(settings["ueb.smtp.Authinfo"], out bool authinfo);
            return new UEBSmtp
            {
                Smtp = settings["ueb.smtp.Smtp"],
                User = settings["ueb.smtp.User"],
                Password = settings["ueb.smtp.Password"],
                Authinfo = authinfo,
                Bp = settings["ueb.smtp.Bp"],
                Failure = settings["ueb.smtp.Failure"],
                Schedule = settings["ueb.smtp.Schedule"],
                ComplianceReport = settings["ueb.smtp.ComplianceReport"]
            };
        }

        public string GetApplianceFqdn()
        {
            return Dns.GetHostName();
        }

        public string GetAssetTag()
        {
            return ConfigurationManager.AppSettings["ueb.assettag"];
        }

        public void Dispose()
        {
        }
    }
}
