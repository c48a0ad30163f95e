using System.ComponentModel.DataAnnotations.Schema;

namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// A named parameter of a VM's app test
    /// </summary>
    public class vm_test_param
    {
        #region Properties

        public int id { get; set; }

        public string name { get; set; }

        public string value { get; set; }

        public int vm_test_id { get; set; }

        [ForeignKey("vm_test_id")]
        public vm_test vm_test { get; set; }

        #endregion
    }
}
