namespace zenmerio.rdr.common
{
    /// <summary>
    /// What a request to a job answers; names of one value are aliases
    /// </summary>
    public enum RunJobResult
    {
        OK = 0,
        Success = OK,
        Error_InProgress = 1,
        JobIsAlreadyRunning = Error_InProgress,
        Cancelled = 2,
        Failure = 3,
        RdrNotLicensed = 4,
        JobNotRunning = 5
    }
}
