// Plain stand-in for Steamworks.NET (its SteamManager and SteamFriends); there is no Steam client here.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get { return true; } }
}

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName() { return System.Environment.UserName; }
    }
}
