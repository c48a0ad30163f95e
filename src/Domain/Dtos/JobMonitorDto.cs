namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// What a running job process reports
    /// </summary>
    public class JobMonitorDto
    {
        public int Progress { get; set; }

        public int ObjectsCompleted { get; set; }

        public int ObjectsLeft { get; set; }
    }
}
