namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// A job's schedule and when it runs next
    /// </summary>
    public class JobScheduledDto
    {
        public bool Enabled { get; set; }

        public int JobId { get; set; }

        public string JobName { get; set; }

        public string NextRunTime { get; set; }

        public string Summary { get; set; }
    }
}
