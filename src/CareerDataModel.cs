/*
 * Builds and tracks the player's career. It creates one Planet per PlanetTypes value, and each
 * planet generates its missions with Passed flags copied from a saved SerializableCareer when one
 * is given. Level is recomputed on every read by scanning the planets in order, and ToSerializable
 * writes the same planet and mission shape back out. CurrentMission holds the selected mission,
 * and NextMission moves it forward within a planet, or onto the next planet once Level has passed
 * the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class CareerDataModel
{
    public const int MissionsToPassEveryLevel = 4;

    public List<Planet> Planets;

    MissionData _currentMission;

    CareerDataModel()
    { }

    /// <summary>
    /// Level is the index of the first planet with fewer than MissionsToPassEveryLevel passed
    /// missions. With 4 needed, 4 passed on Mars and 1 on Titan gives 1. It is recalculated on each
    /// read by walking every mission.
    /// </summary>
    public int Level 
    {
        get 
        {
            for(int i = 0; i < Planets.Count; i++) 
            {
                int passedMissions = 0;
                for(int j = 0; j < Planets[i].Missions.Count; j++)
                {
                    if(Planets[i].Missions[j].Passed) {
                        passedMissions++;
                    }
                }

                if(passedMissions < MissionsToPassEveryLevel) {
                    return i;
                }
            }
            // He finished all the levels
            return Planets.Count;
        }
    }

    public static CareerDataModel GenerateNewDataModel(SerializableCareer serializable = null)
    {
        CareerDataModel result          = new CareerDataModel();
        result.Planets                  = new List<Planet>();
        
        foreach(Planet.PlanetTypes planetType in Enum.GetValues(typeof(Planet.PlanetTypes)))
        {
            var planet                  = new Planet(planetType);
            // The saved planet is matched by its enum int value. If none matches, or nothing was
            // saved, that planet's missions start unpassed.
            var serializablePlanet      = serializable != null ? serializable.Planets.FirstOrDefault(s => s.Planet == (int)planetType) : null;
            planet.GenerateMissionDatas(serializablePlanet);
            result.Planets.Add(planet);
        }

        return result;
    }

    public SerializableCareer ToSerializable()
    {
        return new SerializableCareer{
            Planets = Planets.Select(p => new SerializablePlanet{
                Planet = (int)p.Type,
                Missions = p.Missions.Select(m => new SerializableMission{
                    Mission = m.MissionNumber,
                    Passed = m.Passed
                }).ToArray()
            }).ToArray()
        };
    }

    public bool NextMission() 
    {
        // Mission numbers below MissionsPerPlanet - 1 step to the next mission on the same planet.
        // From Mars mission 7 it moves to Titan mission 0 only when Level is at least 1. With
        // Level 0, or on the last planet, it returns false and CurrentMission is left unchanged.
        if(CurrentMission.MissionNumber < Planet.MissionsPerPlanet - 1) {
            CurrentMission = Planets[(int)CurrentMission.Planet].Missions[CurrentMission.MissionNumber + 1];
            return true;
        } else if((int)CurrentMission.Planet < Planets.Count - 1 && Level > (int)CurrentMission.Planet) {
            CurrentMission = Planets[(int)CurrentMission.Planet + 1].Missions[0];
            return true;
        }

        return false;
    }

    public MissionData CurrentMission
    {
        get { return _currentMission; }
        set { 
            if(_currentMission != value) {
                _currentMission = value;
            }
        }
    }
}
