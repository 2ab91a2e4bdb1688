/*
 * Places rods between two points and rebuilds them from save records. CreatePart spawns a
 * kinematic rod with its collider off at the start point, and FinalizePartObj then stretches it to
 * the end point and makes it solid and visible. FromSerializable runs both in that order, then
 * starts a coroutine that reconnects saved joints over later frames, once the beams they name
 * exist.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RodBuilder : BaseGridBuilder
{
    public override void FinalizePartObj(GameObject rodObj, Vector3 startPosition, Vector3 endPosition)
    {
        SetScale((startPosition - endPosition).magnitude, rodObj);
        // The rod is centred on the midpoint, and LookAt aligns its forward axis with the
        // start-to-end direction.
        rodObj.transform.position = (startPosition + endPosition) / 2f;
        rodObj.transform.LookAt(endPosition);
        rodObj.GetComponentInChildren<Collider>().enabled = true;
        rodObj.GetComponentInChildren<Renderer>().enabled = true;
        var rod = rodObj.GetComponent<Rod>();
        rod.StartPos = startPosition;
        rod.EndPos = endPosition;
        var perMeterMass = 0.6f;
        // Mass grows by 0.6 per metre, so a 5 m rod weighs 3, while short rods are raised to
        // Rod.MinMass.
        rodObj.GetComponent<Rigidbody>().mass = Mathf.Max(Rod.MinMass, (startPosition - endPosition).magnitude * perMeterMass);
        rod.Init();
    }

    public override GameObject CreatePart(Vector3 start, int index)
    {
        var rod = Object.Instantiate(Prefabs[index], RoverBuilder.RoversRoot.transform);
        rod.GetComponentInChildren<Collider>().enabled = false;
        rod.GetComponent<Rigidbody>().isKinematic = true;
        rod.transform.position = start;
        rod.GetComponent<Rod>().Index = index;
        return rod;
    }

    public GameObject FromSerializable(SerializableRod serializable)
    {
        var newRod = CreatePart(serializable.StartPos, serializable.Index);
        newRod.GetComponent<Rod>().SetId(serializable.Id);
        FinalizePartObj(newRod, serializable.StartPos, serializable.EndPos);
        StartCoroutine(GenerateJointsFromSerializable(newRod, serializable));
        return newRod;
    }

    private IEnumerator GenerateJointsFromSerializable(GameObject mainRod, SerializableRod serializable)
    {
        var hingeJoints = new List<SerializableHingeJoint>(serializable.HingeJoints);
        var fixedJoints = new List<SerializableFixedJoint>(serializable.FixedJoints);
        // There are up to 10 passes, one per frame, and the yield comes first so parts created in
        // the same frame as this rod can be found. A joint whose beam never turns up in those
        // passes is not made.
        for (var attempt = 0; attempt < 10; attempt++)
        {
            yield return null;
            if (hingeJoints.Count == 0 && fixedJoints.Count == 0)
            {
                break;
            }

            for (var i = 0; i < hingeJoints.Count; i++)
            {
                var beam = ObjectFinder.GetBeamById(hingeJoints[i].SecondaryBeamId);
                if (beam != null)
                {
                    MakeHingeJoint(mainRod.GetComponent<Rod>(), beam);
                    hingeJoints.RemoveAt(i);
                    // Stepping back after RemoveAt keeps the next entry, which has shifted into
                    // slot i, from being skipped.
                    i--;
                }
            }

            for (var i = 0; i < fixedJoints.Count; i++)
            {
                var beam = ObjectFinder.GetBeamById(fixedJoints[i].SecondaryBeamId);
                if (beam != null)
                {
                    MakeFixedJoint(mainRod.GetComponent<Rod>(), beam);
                    fixedJoints.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
