/*
 * Where the player selector's loading of the player list stands: not started, under way, done, or
 * failed to get the list from the server.
 */
namespace QuateVia.playerselector
{
    public enum LoadingStatus
    {
        NotLoaded = 0,
        Loading,
        Loaded,
        FailedFromServer,
    }
}
