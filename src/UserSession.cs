/*
 * Holds the current player's name and career in a single lazily created shared instance; creating
 * a player selects it only when storage reports success.
 */
using UnityEngine;

public class UserSession
{
    private static UserSession _instance;
    public string Name;
    public CareerDataModel Career;

    public static UserSession Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new UserSession();
            }
            return _instance;
        }
    }

    public void SelectPlayer(string name)
    {
        Name = name;
        Career = CareerStorageModel.GetUserCareer(name);
    }

    public bool CreatePlayer(string name)
    {
        var result = CareerStorageModel.CreatePlayer(name);
        // On failure, the previously selected name and career stay unchanged.
        if (result)
        {
            SelectPlayer(name);
        }

        return result;
    }
}
