namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// The result of a job session or step; names of one value are aliases
    /// </summary>
    public enum JobResult : short
    {
        Ok = 0,
        Success = Ok,
        Replicated = Ok,
        Warning = 1,
        Warn = Warning,
        Error = 2,
        Fail = Error,
        Failed = Error,
        Skip = 3,
        Skipped = Skip,
        InProgress = 4
    }
}
