/*
 * Creates hydraulic parts. CreateMechanic spawns the prefab under RoversRoot at a start point with
 * the default keys. MakeJoint links the start and end beams with a stiff SpringJoint whose min and
 * max distance equal the built length, then sets the hydraulic's range. FromSerializable rebuilds
 * a saved hydraulic through the base builder, using its saved index and keys.
 */
using UnityEngine;

public class HydraulicBuilder : MechanicBuilder
{
    public GameObject HydraulicPrefab;

    public int CurrentIndex = 0;

    void Start()
    {
        Init();
    }

    public override bool MakeJoint(MechanicPart part)
    {
        // A missing beam or a hydraulic joining a beam to itself reports Error and fails.
        if (part.endBeam == part.startBeam ||
            part.startBeam == null ||
            part.endBeam == null)
        {
            Error();
            return false;
        }

        var length = (part.EndPos - part.StartPos).magnitude;

        SpringJoint newJoint = part.startBeam.gameObject.AddComponent<SpringJoint>();
        // enableCollision lets the two connected beams collide with each other.
        newJoint.enableCollision = true;
        newJoint.connectedBody = part.endBeam.GetComponent<Rigidbody>();
        // Equal min and max distances hold the separation at the built length, with spring 5000
        // and damper 100.
        newJoint.minDistance = length;
        newJoint.maxDistance = length;
        newJoint.spring = 5000;
        newJoint.damper = 100;
        newJoint.tolerance = 0.005f;
        // The anchors are set by hand from the world endpoints, converted into each beam's local
        // space, so the joint acts exactly at StartPos and EndPos.
        newJoint.autoConfigureConnectedAnchor = false;
        newJoint.anchor = part.startBeam.transform.worldToLocalMatrix.MultiplyPoint(part.StartPos);
        newJoint.connectedAnchor = part.endBeam.transform.worldToLocalMatrix.MultiplyPoint(part.EndPos);
        part.Joint = newJoint;
        (part as Hydraulic).InitDist(length);

        return true;
    }

    public override MechanicPart CreateMechanic(Vector3 pos, Beam startBeam)
    {
        var hydraulicObj = Instantiate(HydraulicPrefab, RoverBuilder.RoversRoot.transform);

        var hydraulic = hydraulicObj.GetComponent<Hydraulic>();
        hydraulic.startBeam = startBeam;
        hydraulic.StartPos = pos;
        hydraulic.Index = CurrentIndex;

        for (int i = 0; i < Hydraulic.DefaultActions.Length; i++)
            hydraulic.SetKey(i, Hydraulic.DefaultActions[i]);

        return hydraulic;
    }

    public MechanicPart FromSerializable(SerializableHydraulic serializable)
    {
        // CurrentIndex is swapped for the saved index while the base builder creates the part,
        // then restored.
        var savedIndex = CurrentIndex;
        CurrentIndex = serializable.Index;
        var part = base.FromSerializable(serializable) as Hydraulic;
        CurrentIndex = savedIndex;
        if (part == null)
            return null;
        part.InitializeLength = serializable.InitializeLength;
        // InitDist runs after InitializeLength is restored, so the range uses the saved value.
        part.InitDist((part.EndPos - part.StartPos).magnitude);

        for (int i = 0; i < Hydraulic.DefaultActions.Length; i++)
            part.SetKey(i, (KeyCode)(serializable.Actions != null && serializable.Actions.Length > i ? serializable.Actions[i] : (int)Hydraulic.DefaultActions[i]));

        return part;
    }
}
