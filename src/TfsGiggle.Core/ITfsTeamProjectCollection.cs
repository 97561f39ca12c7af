namespace TfsGiggle.Core
{
    /// <summary>
    /// A team project collection; its services come through IServiceProvider.
    /// </summary>
    public interface ITfsTeamProjectCollection
    {
        void EnsureAuthenticated();
    }
}
