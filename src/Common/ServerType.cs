namespace zenmerio.rdr.common
{
    /// <summary>
    /// The kind of server a profile recovers to
    /// </summary>
    public enum ServerType : int
    {
        none = 0,
        vmware = 1,
        hyperv = 2
    }
}
