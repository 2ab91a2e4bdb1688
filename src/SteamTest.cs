using UnityEngine;

public class SteamTest : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Calling Steam before the manager has initialized would fail, so the name is only read
        // after a successful start.
        if (SteamManager.Initialized) {
            string personaName = Steamworks.SteamFriends.GetPersonaName();
            Debug.Log(personaName);
        }
    }
}
