namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// The state of a job: Normal, or failed over until it is committed or discarded
    /// </summary>
    public enum JobStatus : int
    {
        Normal = 0,
        Failover = 1
    }
}
