// Stand-in for Unity's UnityEngine.Networking (UNet), for running Rain Cycler without the game.
namespace UnityEngine.Networking
{
    // a single player game: this process is the server unless the host says otherwise
    public static class NetworkServer
    {
        public static bool active { get; set; } = true;
    }
}
