namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// Counts by result for a report
    /// </summary>
    public class SummaryDTO
    {
        public int Success { get; set; }

        public int Warning { get; set; }

        public int Failed { get; set; }

        public int Total => Success + Warning + Failed;
    }
}
