// Stand-in for the UEB appliance's SMTP settings (see UebWrapper.cs).
namespace zenmerio.rdr.ueb.dtos
{
    public class UEBSmtp
    {
        public string Smtp { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public bool Authinfo { get; set; }

        /// <summary>
        /// Recipient lists, separated by spaces
        /// </summary>
        public string Bp { get; set; }

        public string Failure { get; set; }

        public string Schedule { get; set; }

        public string ComplianceReport { get; set; }
    }
}
