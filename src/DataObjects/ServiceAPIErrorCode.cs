namespace ElroNex.DataObjects
{
    /// <summary>
    /// Outcome of a service call; None means it succeeded.
    /// </summary>
    public enum ServiceAPIErrorCode
    {
        None = 0,
        Failure = 1
    }
}
