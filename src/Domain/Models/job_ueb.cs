namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// A job of the UEB appliance, stored in the job table under its own discriminator
    /// </summary>
    public class job_ueb : job
    {
    }
}
