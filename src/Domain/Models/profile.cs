/*
 * The settings a job runs with: the host, datastore, resource pool and networks that recovered VMs
 * use, the RPO and RTO objectives in minutes, and a compliance flag. IsValid checks the required
 * text fields and returns nothing, so success means it returned normally and failure arrives as an
 * ArgumentException.
 */
using System;
using zenmerio.rdr.common;

namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// The settings a job runs with: where VMs are recovered and its compliance objectives
    /// </summary>
    public class profile
    {
        #region Properties

        public int id { get; set; }

        public string appliance_network { get; set; }

        public string datastore_name { get; set; }

        public string datastore_ref { get; set; }

        public string host_name { get; set; }

        public string host_ref { get; set; }

        public bool is_compliance_enabled { get; set; }

        public string name { get; set; }

        public string recovery_network_name { get; set; }

        public string recovery_network_ref { get; set; }

        public string recovery_network_vlan { get; set; }

        public string resource_pool_name { get; set; }

        public string resource_pool_ref { get; set; }

        /// <summary>
        /// Recovery point objective, in minutes
        /// </summary>
        public int rpo { get; set; }

        public int rpo_frequency { get; set; }

        /// <summary>
        /// Recovery time objective, in minutes
        /// </summary>
        public int rto { get; set; }

        public int rto_frequency { get; set; }

        public string server_id { get; set; }

        /// <summary>
        /// An unset server_type is 0, which is ServerType.none.
        /// </summary>
        public ServerType server_type { get; set; }

        public string test_network_name { get; set; }

        public string test_network_ref { get; set; }

        public string test_network_vlan { get; set; }

        public int version { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Throws an ArgumentException naming the first required field, in column order, that is empty
        /// </summary>
        public void IsValid()
        {
            // Resource pool, VLAN and numeric fields are not listed, so they may stay empty or
            // zero; with datastore_ref and name both blank, the exception names datastore_ref,
            // whose entry comes earlier.
            var required = new[]
            {
                new { field = nameof(appliance_network), value = appliance_network },
                new { field = nameof(datastore_name), value = datastore_name },
                new { field = nameof(datastore_ref), value = datastore_ref },
                new { field = nameof(host_name), value = host_name },
                new { field = nameof(host_ref), value = host_ref },
                new { field = nameof(name), value = name },
                new { field = nameof(recovery_network_name), value = recovery_network_name },
                new { field = nameof(recovery_network_ref), value = recovery_network_ref },
                new { field = nameof(server_id), value = server_id },
                new { field = nameof(test_network_name), value = test_network_name },
                new { field = nameof(test_network_ref), value = test_network_ref }
            };
            foreach (var r in required)
            {
                // Whitespace counts as empty, so a name of "  " fails just as null does, and the
                // exception's ParamName is the field name.
                if (string.IsNullOrWhiteSpace(r.value))
                    throw new ArgumentException($"{r.field} is required", r.field);
            }
        }

        #endregion
    }
}
