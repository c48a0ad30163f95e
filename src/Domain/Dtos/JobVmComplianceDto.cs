using zenmerio.rdr.domain.models;

namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// The RPO and RTO status of a job's VM, with the measured times
    /// </summary>
    public class JobVmComplianceDto
    {
        public int job_id { get; set; }

        public string job_name { get; set; }

        public string name { get; set; }

        public JobResult rpo_status { get; set; }

        public JobResult rto_status { get; set; }

        public string rpo_actual { get; set; }

        public string rto_actual { get; set; }
    }
}
