namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// The unit of a schedule's interval
    /// </summary>
    public enum IntervalUnit : short
    {
        Minutes = 0,
        Hours = 1
    }
}
