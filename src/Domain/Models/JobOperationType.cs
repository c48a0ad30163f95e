namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// The operation a job session ran; Test is another name of test
    /// </summary>
    public enum JobOperationType : short
    {
        test = 0,
        Test = test,
        testNetwork = 1,
        failover = 2,
        commit = 3,
        discard = 4,
        Backup = 5
    }
}
