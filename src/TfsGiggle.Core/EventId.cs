namespace TfsGiggle.Core
{
    /// <summary>
    /// The event ids that travel with the engine's error and fatal log events.
    /// </summary>
    public enum EventId
    {
        IndexModelConstructorFailed = 1,
        DocumentDelete,
        DocumentAdd,
        ExpandChangeset,
        JobManagerOpen,
        CurrentDomainUnhandledException,
        BackgroundStart,
        OnStopException
    }
}
