/// <summary>
/// Holds one mission's state and static lookups. Planet.GenerateMissionDatas fills Description and
/// GroundMesh from the two static helpers when the career is built. SceneName is derived on each
/// read from Planet and MissionNumber. Passed is the only field that changes later and is saved.
/// </summary>
public class MissionData 
{
    public bool Passed        = false;
    public int MissionNumber;
    public string Description;
    public string GroundMesh;
    public string SceneName {
        get { return GetMissionSceneName(); }
    }

    public Planet.PlanetTypes Planet;

    /// <summary>
    /// Covers mission numbers 0 to 7 on Mars and Titan, matching MissionsPerPlanet. Any other
    /// number, or another planet type, returns null.
    /// </summary>
    public static string GetMissionDescription(Planet.PlanetTypes planet, int missionNumber)
    {
        switch(planet)
        {
        case global::Planet.PlanetTypes.Mars:
            if(missionNumber == 0)
                return "Travel to the red telepad";
            else if(missionNumber == 1)
                return "Travel to the red telepad";
            else if(missionNumber == 2)
                return "Travel to the red telepad";
            else if(missionNumber == 3)
                return "Travel to the red telepad";
            else if(missionNumber == 4)
                return "Collect all the supply boxes to the telepad";
            else if(missionNumber == 5)
                return "Collect all the supply boxes to the telepad";
            else if(missionNumber == 6)
                return "Travel to the red telepad";
            else if(missionNumber == 7)
                return "Collect all supply boxes";
            return null;
        case global::Planet.PlanetTypes.Titan:
            if(missionNumber == 0)
                return "Travel to the red telepad";
            else if(missionNumber == 1)
                return "Collect all the supply boxes to the telepad";
            else if(missionNumber == 2)
                return "Collect all the supply boxes to the telepad";
            else if(missionNumber == 3)
                return "Collect all the supply boxes to the telepad";
            else if(missionNumber == 4)
                return "Travel to the red telepad";
            else if(missionNumber == 5)
                return "Travel to the red telepad";
            else if(missionNumber == 6)
                return "Travel to the red telepad";
            else if(missionNumber == 7)
                return "Travel to the red telepad";
            return null;
        default:
            return null;
        }
    }

    /// <summary>
    /// Builds a Resources path from the enum name. For example, Titan and 3 give
    /// "prefabs/MissionControlLevels/Titan/Mission3", which the mission menu loads as a preview.
    /// </summary>
    public static string GetGroundMeshName(Planet.PlanetTypes planet, int missionNumber)
    {
        return "prefabs/MissionControlLevels/" + planet.ToString() + "/Mission" + missionNumber;
    }

    /// <summary>
    /// Mars mission 2 maps to "mission2" and Titan mission 2 to "titanmission2". Other planet types
    /// give null.
    /// </summary>
    string GetMissionSceneName() {
        switch(Planet) {
        case global::Planet.PlanetTypes.Mars:
            return $"mission{MissionNumber}";
        case global::Planet.PlanetTypes.Titan:
            return $"titanmission{MissionNumber}";
        default:
            return null;
        }
    }
}
