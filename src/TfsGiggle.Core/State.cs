namespace TfsGiggle.Core
{
    /// <summary>
    /// The state of a job.
    /// </summary>
    public enum State
    {
        None,
        Waiting,
        Running,
        Success,
        Error
    }
}
