/*
 * Describes one planet of the career: its type, its sprites and its list of missions. The
 * constructor loads both sprites from Resources by the enum's int value. GenerateMissionDatas must
 * then be called once to fill the eight missions.
 */
using System.Collections.Generic;
using UnityEngine;

public class Planet
{
    public enum PlanetTypes {
        Mars,
        Titan,
    }

    public const int MissionsPerPlanet = 8;

    public PlanetTypes Type;
    public List<MissionData> Missions;
    public Sprite Img;
    public Sprite RankImg;

    public Planet(PlanetTypes type)
    {
        Type        = type;
        Missions    = new List<MissionData>();
        // Paths use the enum index: Titan loads "images/planets/planet1" and "images/rank1".
        Img         = Resources.Load<Sprite>($"images/planets/planet{(int)type}");
        RankImg     = Resources.Load<Sprite>($"images/rank{(int)type}");
    }

    /// <summary>
    /// Appends to Missions, so calling it twice gives 16 entries. A saved planet is read by index,
    /// so it needs at least MissionsPerPlanet missions stored in order.
    /// </summary>
    public void GenerateMissionDatas(SerializablePlanet planet = null)
    {
        for(int i = 0; i < MissionsPerPlanet; i++)
        {
            Missions.Add(new MissionData{
                Passed = planet != null ? planet.Missions[i].Passed : false,
                MissionNumber = i,
                Planet = Type,
                Description = MissionData.GetMissionDescription(Type, i),
                GroundMesh = MissionData.GetGroundMeshName(Type, i)
            });
        }
    }
}
