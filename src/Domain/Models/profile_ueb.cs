namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// A profile of the UEB appliance, stored in the profile table under its own discriminator
    /// </summary>
    public class profile_ueb : profile
    {
    }
}
