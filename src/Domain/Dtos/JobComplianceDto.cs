using zenmerio.rdr.domain.models;

namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// The RPO and RTO status of a job
    /// </summary>
    public class JobComplianceDto
    {
        public int job_id { get; set; }

        public string job_name { get; set; }

        public JobResult rpo_status { get; set; }

        public JobResult rto_status { get; set; }
    }
}
