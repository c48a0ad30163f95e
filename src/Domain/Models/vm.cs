/*
 * A protected VM of a job, with its recovery placement and network, guest settings, and the app
 * tests and addresses used when it is recovered. vm_ips and vm_tests start as empty lists, so a
 * new vm can be filled without null checks. vm_state is not mapped to the table, so a vm read back
 * has it null until code sets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// A protected virtual machine of a job
    /// </summary>
    public class vm
    {
        #region Properties

        public int id { get; set; }

        public int boot_order { get; set; }

        public string datastore_name { get; set; }

        public string datastore_ref { get; set; }

        public int delay { get; set; }

        public string failover_id { get; set; }

        public int guest_credential_id { get; set; }

        public string guest_os { get; set; }

        public int instance_id { get; set; }

        public bool is_failover { get; set; }

        public bool is_poweron { get; set; }

        public int job_id { get; set; }

        public DateTime? last_rp { get; set; }

        public long? last_rt { get; set; }

        public short max_recovery_point { get; set; }

        public int memory_mb { get; set; }

        /// <summary>
        /// Required makes name the one string here that may not be null.
        /// </summary>
        [Required]
        public string name { get; set; }

        public int num_cpu { get; set; }

        public string recovery_network_name { get; set; }

        public string recovery_network_ref { get; set; }

        public string recovery_network_vlan { get; set; }

        public string resource_pool_name { get; set; }

        public string resource_pool_ref { get; set; }

        public string vm_ref { get; set; }

        public VirtualMachineType vm_type { get; set; }

        /// <summary>
        /// Power state reported by the hypervisor, not stored
        /// </summary>
        [NotMapped]
        public string vm_state { get; set; }

        /// <summary>
        /// The job navigation is joined through the job_id property above.
        /// </summary>
        [ForeignKey("job_id")]
        public job job { get; set; }

        /// <summary>
        /// Addresses refer back to this vm through their own vm_id.
        /// </summary>
        public List<vm_ip> vm_ips { get; set; } = new List<vm_ip>();

        public List<vm_test> vm_tests { get; set; } = new List<vm_test>();

        #endregion
    }
}
