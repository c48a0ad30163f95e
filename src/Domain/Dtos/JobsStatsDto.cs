namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// Test session counts by result, for one job of a list
    /// </summary>
    public class JobsStatsDto
    {
        public int JobId { get; set; }

        public string Name { get; set; }

        public int Successful { get; set; }

        public int Warning { get; set; }

        public int Failed { get; set; }
    }
}
