namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// A vm of the UEB appliance, stored in the vm table under its own discriminator
    /// </summary>
    public class vm_ueb : vm
    {
    }
}
