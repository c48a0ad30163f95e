namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// The hypervisor a VM is protected on
    /// </summary>
    public enum VirtualMachineType : short
    {
        Vmware = 0,
        Hyperv = 1,
        Hypervdp = 2
    }
}
