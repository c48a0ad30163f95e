namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// Test session counts of a job by result
    /// </summary>
    public class SessionStatsDto
    {
        public int Successful { get; set; }

        public int Warning { get; set; }

        public int Failed { get; set; }
    }
}
