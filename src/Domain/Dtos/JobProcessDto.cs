/*
 * Holds what is reported about one running job process; its Pid is kept as a string, not a number.
 */
namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// A running job process
    /// </summary>
    public class JobProcessDto
    {
        public string Pid { get; set; }

        public int JobId { get; set; }

        public string Operation { get; set; }

        public string Status { get; set; }

        public string Name { get; set; }
    }
}
