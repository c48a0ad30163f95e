using System.ComponentModel.DataAnnotations.Schema;

namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// A network address given to a VM when it is recovered
    /// </summary>
    public class vm_ip
    {
        #region Properties

        public int id { get; set; }

        public string dns1 { get; set; }

        public string dns2 { get; set; }

        public string gateway { get; set; }

        public string ip_addr { get; set; }

        public string mask { get; set; }

        public string name { get; set; }

        public int vm_id { get; set; }

        [ForeignKey("vm_id")]
        public vm vm { get; set; }

        #endregion
    }
}
