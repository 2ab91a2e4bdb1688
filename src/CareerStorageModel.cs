/*
 * Keeps player names as one JSON list under a single PlayerPrefs key, and each player's career
 * under a key made from the name. Creating a player also registers and saves a tutorial rover
 * through StorageModel. Deleting removes the name, the career key and all of that player's rovers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static class CareerStorageModel
{
    private const string _playerCareerFormat = "Player_{0}_career";
    private const string _playersKey = "players_key";

    public static String[] GetPlayers()
    {
        // PlayerPrefs returns an empty string for a missing key, which gives an empty array.
        var encodedPlayers = PlayerPrefs.GetString(_playersKey);
        if (!string.IsNullOrEmpty(encodedPlayers))
        {
            var players = JsonUtility.FromJson<SerializablePlayers>(encodedPlayers);
            return players.Names;
        }

        return new string[0];
    }

    public static bool CreatePlayer(string name)
    {
        if (PlayerPrefs.HasKey(_playersKey))
        {
            var encodedPlayers = PlayerPrefs.GetString(_playersKey);
            if (!string.IsNullOrEmpty(encodedPlayers) && encodedPlayers != "{}")
            {
                var players = JsonUtility.FromJson<SerializablePlayers>(encodedPlayers);
                var playerList = players.Names.ToList();
                if (playerList.Contains(name))
                {
                    // A duplicate name returns false and writes nothing.
                    return false; //in case of player is a unique
                }

                playerList.Add(name);
                PlayerPrefs.SetString(_playersKey, JsonUtility.ToJson(new SerializablePlayers(playerList.ToArray())));

                //add new player's tutorial rover to storage
                var tutorialRoverRef = string.Format(GameHandler.RoverIdStringFormat, 
                    Planet.PlanetTypes.Mars,
                    0,
                    0);
                StorageModel.AddRoverName(name, tutorialRoverRef);
                StorageModel.SaveRover(name, tutorialRoverRef, PreFilledRovers.rover1);
                
                return true;
            }
        }

        // Reached when no list exists, or it is empty or "{}". This writes an empty list, then
        // adds the name as above, with its tutorial rover.
        PlayerPrefs.SetString(_playersKey, JsonUtility.ToJson(new SerializablePlayers(new string[0])));

        // This call ends only if the JSON just written is neither empty nor "{}", so it takes the
        // branch above.
        return CreatePlayer(name);
    }

    internal static void DeletePlayer(string name)
    {
        if (PlayerPrefs.HasKey(_playersKey))
        {
            var encodedPlayers = PlayerPrefs.GetString(_playersKey);
            if (!string.IsNullOrEmpty(encodedPlayers) && encodedPlayers != "{}")
            {
                var players = JsonUtility.FromJson<SerializablePlayers>(encodedPlayers);
                var playerList = players.Names.ToList();
                // An unknown name is tolerated: the list is rewritten unchanged, and the career
                // and rover cleanup still run.
                if (playerList.Contains(name))
                {
                    playerList.Remove(name);
                }

                PlayerPrefs.SetString(_playersKey, JsonUtility.ToJson(new SerializablePlayers(playerList.ToArray())));

                var playerCareerKey = string.Format(_playerCareerFormat, name);
                if (PlayerPrefs.HasKey(playerCareerKey))
                {
                    PlayerPrefs.DeleteKey(playerCareerKey);
                }

                StorageModel.RemoveAllRovers(name);
            }
        }
    }

    public static void SaveUserCareer(CareerDataModel career, string userName)
    {
        string playerCareerKey = string.Format(_playerCareerFormat, userName);
        var careerJson = JsonUtility.ToJson(career.ToSerializable());
        // JSON of three characters or fewer, such as "{}", is not stored, so the earlier saved
        // career stays.
        if (!string.IsNullOrEmpty(careerJson) && careerJson.Length > 3)
        {
            PlayerPrefs.SetString(playerCareerKey,
                careerJson);
        }
    }

    public static CareerDataModel GetUserCareer(string userName)
    {
        string playerCareerKey = string.Format(_playerCareerFormat, userName);
        // A missing key reads as an empty string, which still goes through FromJson and
        // GenerateNewDataModel.
        String playerSerializedCareer = PlayerPrefs.GetString(playerCareerKey);
        if (playerSerializedCareer != null)
        {
            SerializableCareer serializableCareer = JsonUtility.FromJson<SerializableCareer>(playerSerializedCareer);
            return CareerDataModel.GenerateNewDataModel(serializableCareer);
        }


        return CareerDataModel.GenerateNewDataModel(null);
    }
}
