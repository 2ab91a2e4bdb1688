using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Places bearings where beams meet: the beams at the point turn about one of them, the axle,
/// which the orientation picks.
/// </summary>
public class BearingBuilder : MonoBehaviour
{
    public List<Beam> GetSecondaryBeams(Vector3 position, int orientation)
    {
        List<Beam> secondaryBeams;
        GetMainBeam(position, orientation, out secondaryBeams);
        return secondaryBeams;
    }

    public Vector3? TryDefinePosition(Vector3 mousePos, int orientation, Transform transform)
    {
        var pos = new Vector3();
        var beam = ObjectFinder.GetObject<Beam>(mousePos, ref pos);
        if (beam != null)
        {
            pos = beam.GetNearestGridPoint(pos);
            List<Beam> secondaryBeams;
            var mainBeam = GetMainBeam(pos, orientation, out secondaryBeams);
            if (mainBeam != null && secondaryBeams.Count > 0)
            {
                // The ghost faces along the axle, the direction the bearing turns about.
                transform.position = pos;
                transform.LookAt(pos + (mainBeam.EndPos - mainBeam.StartPos));
                return pos;
            }
        }

        return null;
    }

    /// <summary>
    /// Replaces the fixed joints between the axle and each other beam at the position with hinge
    /// joints on the axle about its own length. The forward is not used: the bearing faces along
    /// the axle.
    /// </summary>
    public Bearing CreateBearing(Vector3 position, Vector3 forward, int orientation)
    {
        List<Beam> secondaryBeams;
        var mainBeam = GetMainBeam(position, orientation, out secondaryBeams);
        if (mainBeam == null || secondaryBeams.Count == 0)
        {
            return null;
        }

        var bearingObj = new GameObject("bearing");
        bearingObj.transform.parent = RoverBuilder.RoversRoot.transform;
        var bearingPrefab = Resources.Load<GameObject>("prefabs/Bearing");
        Instantiate(bearingPrefab, new Vector3(), Quaternion.identity, bearingObj.transform);
        bearingObj.transform.position = position;
        bearingObj.transform.forward = mainBeam.EndPos - mainBeam.StartPos;
        bearingObj.layer = LayerMask.NameToLayer("bearings");

        var mainBody = mainBeam.GetComponent<Rigidbody>();
        var joints = new List<HingeJoint>();
        foreach (var beam in secondaryBeams)
        {
            var body = beam.GetComponent<Rigidbody>();
            foreach (var fixedJoint in beam.GetComponents<FixedJoint>())
            {
                if (fixedJoint.connectedBody == mainBody)
                {
                    Destroy(fixedJoint);
                }
            }
            foreach (var fixedJoint in mainBeam.GetComponents<FixedJoint>())
            {
                if (fixedJoint.connectedBody == body)
                {
                    Destroy(fixedJoint);
                }
            }

            // As BaseGridBuilder.MakeHingeJoint: anchor and axis in the axle's local space.
            var joint = mainBeam.gameObject.AddComponent<HingeJoint>();
            joint.connectedBody = body;
            joint.anchor = mainBeam.transform.worldToLocalMatrix * (position - mainBeam.transform.position);
            joint.axis = mainBeam.transform.worldToLocalMatrix * (mainBeam.EndPos - mainBeam.StartPos).normalized;
            joint.autoConfigureConnectedAnchor = true;
            joint.breakForce = 6000;
            joints.Add(joint);
        }

        var bearing = bearingObj.AddComponent<Bearing>();
        bearing.MainBeam = mainBeam;
        bearing.Orientation = orientation;
        bearing.Joints = joints;
        bearing.Init();
        return bearing;
    }

    public GameObject FromSerializable(SerializableBearing serializable)
    {
        var bearing = CreateBearing(serializable.Position, serializable.Forward, serializable.Orientation);
        if (bearing != null)
        {
            bearing.SetId(serializable.Id);
            return bearing.gameObject;
        }

        return null;
    }

    /// <summary>
    /// Returns the axle among the beams at the position, or null when there are none; the others
    /// go to secondaryBeams. The beams are ordered by id, so a saved orientation picks the same
    /// axle after loading.
    /// </summary>
    private Beam GetMainBeam(Vector3 position, int orientation, out List<Beam> secondaryBeams)
    {
        var nearestPoint = position;
        secondaryBeams = ObjectFinder.GetNearestBeams(position, ref nearestPoint).OrderBy(b => b.OwnId, StringComparer.Ordinal).ToList();
        if (secondaryBeams.Count == 0)
        {
            return null;
        }

        // Scrolling can make the orientation negative, so it is wrapped into 0 to Count - 1.
        var mainBeam = secondaryBeams[(orientation % secondaryBeams.Count + secondaryBeams.Count) % secondaryBeams.Count];
        secondaryBeams.Remove(mainBeam);
        return mainBeam;
    }
}
