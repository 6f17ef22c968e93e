// Stand-in for SteamManager, the Steamworks.NET helper script that starts the Steam API.
// Steam is not running here, so it never initializes.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized => false;
}
