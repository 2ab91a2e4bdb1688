using System.Collections.Generic;
using System.Linq;
using UnityEngine;
/// <summary>
/// For simple serialization of an image.
/// </summary>
[System.Serializable]
public class SerializableImage {
    public int Width;
    public int Height;
    /// <summary>
    /// Pixel data stored as text so the image fits the primitive-only save format.
    /// </summary>
    public string Data;
}

/// <summary>
/// Represents the player's progress.
/// </summary>
[System.Serializable]
public class SerializableCareer {
    // Planets in the career.
    public SerializablePlanet[] Planets;
}

/// <summary>
/// Represents the player's progress for one mission. 
/// </summary>
[System.Serializable]
public class SerializableMission {
    // Mission level index.
    public int Mission;
    // Does the player passed the Mission.
    public bool Passed;
}

/// <summary>
/// Represents the player's progress for one planet.
/// </summary>
[System.Serializable]
public class SerializablePlanet {
    // The index of the planet.
    public int Planet;
    // Missions in planet.
    public SerializableMission[] Missions;
}

/// <summary>
/// Names of the players as a plain array so the list can be serialized.
/// </summary>
[System.Serializable]
public class SerializablePlayers {
    public string[] Names;
    public SerializablePlayers(string[] names) {
        Names = names;
    }
}

//===============================================================================
/* To serialize data that can be deserialized properly and doesn't cause any issues when loading from a file and uploading to a workshop item,
   all file format objects should include data that only contain: 
   1. Primitive C# types.
   2. Unity vector types.
*/
/// <summary>
/// For joint between two beams which it is allowed to transfer the rotation to the second beam.
/// </summary>
[System.Serializable]
public class SerializableFixedJoint {
    // The id of the main beam.
    public string MainBeamId;
    // The id of the rod id which the hinge connects to the main.
    public string SecondaryBeamId;
    // The force that makes it break.
    public float BreakForce;
    // The torque that makes it break.
    public float BreakTorque;

    /// <summary>
    /// Break limits are stored so restored joints keep their strength.
    /// </summary>
    public SerializableFixedJoint(string mainId, string secondaryId, float breakF, float breakT) {
        MainBeamId = mainId;
        SecondaryBeamId = secondaryId;
        BreakForce = breakF;
        BreakTorque = breakT;
    }
}

/// <summary>
/// For joint between two beams which it is allowed to transfer the rotation to the second beam.
/// </summary>
[System.Serializable]
public class SerializableHingeJoint {
    // The id of the main rod.
    public string MainRodId;
    // The id of the rod id which the hinge connects to the main.
    public string SecondaryBeamId;
    // The force that makes it break.
    public float BreakForce;

    public SerializableHingeJoint(string mainId, string secondaryId, float breakF) {
        MainRodId = mainId;
        SecondaryBeamId = secondaryId;
        BreakForce = breakF;
    }
}

/// <summary>
/// For two beams connected with Joints in center.
/// Except the main beam, it puts one joint in the middle of the second beam and rotates it in the first
/// </summary>
[System.Serializable]
public class SerializableLinkJoint {
    /// <summary>
    /// Allowed values of LinkType, which says whether the secondary part is a beam or a link.
    /// </summary>
    public const string BeamLinkType = "beam";
    public const string LinkLinkType = "link";

    public string MainPartId;
    public string SecondaryPartId;
    public float BreakForce;
    // type could be beam or link
    public string LinkType;

    public SerializableLinkJoint(string mainid, string secondaryId, float breakF, string linkType) {
        MainPartId = mainid;
        SecondaryPartId = secondaryId;
        BreakForce = breakF;
        LinkType = linkType;
    }
}

/// <summary>
/// The Link.
/// </summary>
[System.Serializable]
public class SerializableLink {
    // The id of the link.
    public string Id;
    // Start position of the link.
    public Vector3 StartPos;
    // End position of the link.
    public Vector3 EndPos;
    // The position index of the Beam to which this link belongs.
    public int Index;
    // A list containing the list of all joints the link object has.
    public SerializableLinkJoint[] LinkJoints;

    public SerializableLink(string id, Vector3 startPos, Vector3 endPos, int index, SerializableLinkJoint[] joints) {
        Id = id;
        StartPos = startPos;
        EndPos = endPos;
        LinkJoints = joints;
        Index = index;
    }
}

/// <summary>
/// The Bearing.
/// </summary>
[System.Serializable]
public class SerializableBearing {
    // The id of the bearing.
    public string Id;
    // Position of the bearing.
    public Vector3 Position;
    // Forward vector of the bearing.
    public Vector3 Forward;
    // Orientation of the bearing.
    public int Orientation;
}

/// <summary>
/// The Tire.
/// </summary>
[System.Serializable]
public class SerializableTire {
    // The id of the tire.
    public string Id;
    // Position of the tire.
    public Vector3 Position;
    // Forward vector of the tire.
    public Vector3 Forward;
    // The action keys for the tire.
    public int[] Actions;
    // The speed at which the tire turns.
    public float Speed;
}

[System.Serializable]
public class SerializableRotor {
    // The id of the Rotor.
    public string Id;
    // Position of the Rotor.
    public Vector3 Position;
    // Forward vector of the Rotor.
    public Vector3 Forward;
    // The action keys for the Rotor.
    public int[] Actions;

    /// <summary>
    /// Joints that attach rods to this rotor.
    /// </summary>
    public SerializableFixedJoint[] rodJoints;
    // For continuous rotors. the speed at which to rotate.
    public float Speed;
}

[System.Serializable]
public class SerializableSteering {
    // The id of the Steering.
    public string Id;
    // Position of the Steering.
    public Vector3 Position;
    // Forward vector of the Steering.
    public Vector3 Forward;
    // The action keys for the Steering.
    public int[] Actions;
}

/// <summary>
/// The Motor.
/// </summary>
[System.Serializable]
public class SerializableMotor {
    // The id of the motor.
    public string Id;
    // Position of the motor.
    public Vector3 Position;
    // Forward vector of the motor.
    public Vector3 Forward;
}

/// <summary>
/// To define a common structure for Hydraulic and Spring classes to reduce duplication.
/// </summary>
[System.Serializable]
public abstract class SerializableMechanicPart {
    // The id of the part.
    public string Id;
    // The id of the Beam which the part is connected to.
    public string MainBeamId;
    // Start position of the Hydraulic.
    public Vector3 StartPos;
    // End position of the Hydraulic.
    public Vector3 EndPos;
}

/// <summary>
/// The Spring.
/// </summary>
[System.Serializable]
public class SerializableSpring : SerializableMechanicPart {
}

/// <summary>
/// The Hydraulic.
/// </summary>
[System.Serializable]
public class SerializableHydraulic : SerializableMechanicPart {
    // The position index of the beam that it is connected to.
    public int Index;
    // The key codes to extend and retract the Hydraulic.
    public int[] Actions;
    /// <summary>
    /// Length of the hydraulic when it is built.
    /// </summary>
    public float InitializeLength;
}

/// <summary>
/// The Beam.
/// </summary>
[System.Serializable]
public class SerializableBeam {
    // The id of the beam.
    public string Id;
    // The index of the position slot in the current grid.
    public int Index;
    // Start position of the beam.
    public Vector3 StartPos;
    // End position of the beam.
    public Vector3 EndPos;
    // List of all the FixedJoints in the beam.
    public SerializableFixedJoint[] FixedJoints;

    public SerializableBeam(string id, Vector3 startPos, Vector3 endPos, int index, List<SerializableFixedJoint> fixedJoints) {
        Id = id;
        Index = index;
        StartPos = startPos;
        EndPos = endPos;
        // The list is copied into an array because the save format keeps only arrays.
        FixedJoints = fixedJoints.ToArray();
    }
}

/// <summary>
/// The Rod.
/// </summary>
[System.Serializable]
public class SerializableRod {
    // The id of the beam.
    public string Id;
    // The index of the position slot in the current grid.
    public int Index;
    // Start position of the beam.
    public Vector3 StartPos;
    // End position of the beam.
    public Vector3 EndPos;
    // List of all the FixedJoints in the beam.
    public SerializableHingeJoint[] HingeJoints;
    public SerializableFixedJoint[] FixedJoints;

    /// <summary>
    /// Both joint lists must be non-null, since ToArray runs on each.
    /// </summary>
    public SerializableRod(string id, Vector3 startPos, Vector3 endPos, int index, List<SerializableHingeJoint> hingeJoints, List<SerializableFixedJoint> fixedJoints) {
        Id = id;
        Index = index;
        StartPos = startPos;
        EndPos = endPos;
        HingeJoints = hingeJoints.ToArray();
        FixedJoints = fixedJoints.ToArray();
    }
}

[System.Serializable]
public class SerializableCentralUnit {
    /// <summary>
    /// Id of the central unit.
    /// </summary>
    public string Id;

    public Vector3 StartPos;

    /// <summary>
    /// Joints that attach parts to the central unit.
    /// </summary>
    public SerializableFixedJoint[] joints;
}

[System.Serializable]
public class SerializableRover {
    // All the beam in the rover.
    public SerializableBeam[] Beams;
    // All the bearings in the rover.
    public SerializableBearing[] Bearings;
    // All the tires in the rover.
    public SerializableTire[] Tires;
    // All the springs in the rover.
    public SerializableSpring[] Springs;
    // All the hydraulics in the rover.
    public SerializableHydraulic[] Hydraulics;
    // All the rods in the rover.
    public SerializableRod[] Rods;
    // All the motors in the rover.
    public SerializableMotor[] Motors;
    // All the links in the rover.
    public SerializableLink[] Links;
    public SerializableSteering[] Steerings;
    public SerializableCentralUnit CentralUnit;
    public SerializableRotor[] Rotors;

    public SerializableRover(
        CentralUnit cu,
        Beam[] beams,
        Bearing[] bearings,
        Tire[] tires,
        Spring[] springs,
        Hydraulic[] hydraulics,
        Rod[] rods,
        Motor[] motors,
        Link[] links,
        Steering[] steerings,
        Rotor[] rotors) {

        // A rover may have no central unit; the field stays null then, unlike the part arrays.
        CentralUnit = cu != null ? cu.ToSerializable() as SerializableCentralUnit : null;

        // Each part array must be non-null. An entry whose ToSerializable returns another type
        // turns into a null element instead of an error.
        Beams = beams.Select(b => b.ToSerializable() as SerializableBeam).ToArray();
        Bearings = bearings.Select(b => b.ToSerializable() as SerializableBearing).ToArray();
        Tires = tires.Select(t => t.ToSerializable() as SerializableTire).ToArray();
        Springs = springs.Select(s => s.ToSerializable() as SerializableSpring).ToArray();
        Hydraulics = hydraulics.Select(h => h.ToSerializable() as SerializableHydraulic).ToArray();
        Rods = rods.Select(r => r.ToSerializable() as SerializableRod).ToArray();
        Motors = motors.Select(m => m.ToSerializable() as SerializableMotor).ToArray();
        Links = links.Select(l => l.ToSerializable() as SerializableLink).ToArray();

        Steerings  = steerings.Select(s => s.ToSerializable() as SerializableSteering).ToArray();
        Rotors = rotors.Select(r => r.ToSerializable() as SerializableRotor).ToArray();
    }
}

/// <summary>
/// Saved rover names, wrapped in a class so the array can be serialized.
/// </summary>
[System.Serializable]
public class SerializableRoverNames {
    public string[] Names;
}
