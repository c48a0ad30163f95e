namespace zenmerio.rdr.domain.dtos
{
    /// <summary>
    /// A VM's failover state, as a job process reports it
    /// </summary>
    public class VMDto
    {
        public int Id { get; set; }

        public bool IsFailover { get; set; }
    }
}
