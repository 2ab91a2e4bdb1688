/*
 * Builds rotors onto grid parts and checks where they may sit. CreateRotor makes a container
 * holding the rotor prefab and hinges it to the nearest grid part. It then uses IsValidPos to fix
 * the rotor to further touching parts, or discards it if the spot is blocked. IsValidPos reads
 * layer masks that Start stores statically, so Start must run before any check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RotorBuilder : MonoBehaviour
{
    private static LayerMask planeLayer;
    private static LayerMask fogLayer;

    private void Start()
    {
        planeLayer = LayerMask.NameToLayer("buildingPlane");
        fogLayer = LayerMask.NameToLayer("FogVolume");
    }

    public Rotor CreateRotor(Vector3 position, Vector3 forward)
    {
        var rotorHingePoint = position;
        // The hinge point goes in by ref, and the rotor is placed wherever GetNearestGridPart
        // leaves it.
        var gridpart = ObjectFinder.GetNearestGridPart(position, ref rotorHingePoint);
        if (gridpart != null)
        {
            var rotor = new GameObject("rotor");
            rotor.transform.parent = RoverBuilder.RoversRoot.transform;
            var rotorPrefab = Resources.Load<GameObject>("prefabs/Rotor");
            // The prefab is a child at the container's origin, so moving the container carries it
            // along.
            Object.Instantiate(rotorPrefab, new Vector3(), Quaternion.identity, rotor.transform);

            rotor.transform.position = rotorHingePoint;
            rotor.transform.forward = forward;

            rotor.AddComponent<Rigidbody>();
            var joint = rotor.AddComponent<HingeJoint>();
            joint.breakForce = 4500f;
            joint.connectedBody = gridpart.GetComponent<Rigidbody>();
            // Here forward is treated as a direction in the rotor's own frame, which points along
            // local z once transform.forward has been set above.
            joint.axis = rotor.transform.worldToLocalMatrix * forward;
            var rotorComponent = rotor.AddComponent<Rotor>();
            rotorComponent.Joint = joint;
            rotor.layer = LayerMask.NameToLayer("rotors");
            // The hinge must already exist, because IsValidPos reads its connected body. The
            // hinged part counts as a hit and is skipped below, so only other touching parts get
            // fixed joints.
            if (IsValidPos(rotor, out var hits))
            {
                foreach (var hitPart in hits)
                {
                    if (hitPart != gridpart)
                    {
                        var rotorRodJoint = rotor.AddComponent<FixedJoint>();
                        rotorRodJoint.connectedBody = hitPart.GetComponent<Rigidbody>();
                    }
                }

                rotorComponent.Init();

                rotorComponent.Speed = Rotor.DefaultSpeed;
                for (int i = 0; i < BaseRotaryPart.DefaultActions.Length; i++)
                {
                    rotorComponent.SetKey(i, BaseRotaryPart.DefaultActions[i]);
                }

                return rotorComponent;
            }
            else
            {
                Destroy(rotor);
            }
        }

        return null;
    }

    public static void CreateFixedJoint(Rotor rotor, GridPart part)
    {
        var fixedJoint = rotor.gameObject.AddComponent<FixedJoint>();
        fixedJoint.connectedBody = part.gameObject.GetComponent<Rigidbody>();
    }

    public Vector3? TryDefinePosition(Vector3 mousePos, int orientation, Transform transform)
    {
        var pos = new Vector3();
        var gridpart = ObjectFinder.GetObject<GridPart>(mousePos, ref pos);
        if (gridpart != null)
        {
            pos = gridpart.GetNearestGridPoint(pos);
            // Even orientations face along the part from StartPos to EndPos and odd ones face the
            // other way; orientation 3 gives -1.
            var mult = orientation % 2 == 0 ? 1 : -1;
            transform.position = pos;
            transform.LookAt(pos + mult * (gridpart.EndPos - gridpart.StartPos));
            return pos;
        }

        return null;
    }

    public static bool IsValidPos(GameObject rotor, out List<GridPart> hits)
    {
        hits = new List<GridPart>();
        // The sizes are half extents, so the box is 0.52 by 0.52 and only 0.16 deep along the
        // rotor's forward axis, and it skips the building plane and fog layers.
        var hitColliders = Physics.OverlapBox(rotor.transform.position, new Vector3(0.26f, 0.26f, 0.08f),
            rotor.transform.rotation,
            ~((1 << planeLayer.value) | (1 << fogLayer.value)));
        foreach (var hit in hitColliders)
        {
            var hitGridPart = hit.gameObject.GetComponentInParent<GridPart>();
            if (hitGridPart != null && !(hitGridPart is Link))
            {
                var intersectPos = hitGridPart.GetNearestPoint(rotor.transform.position);
                var dst = (intersectPos - rotor.transform.position).magnitude;
                // A part whose nearest point lies between 0.125 and 0.2625 from the rotor centre
                // is a hit, and so is the hinged part at any distance. A part nearer than 0.125
                // rejects the spot, and farther parts are ignored. For example, at 0.2 a part is a
                // hit, and at 0.1 the spot fails.
                if (dst < 0.2625 && dst > 0.125 || hitGridPart.gameObject == rotor.GetComponent<HingeJoint>().connectedBody.gameObject)
                {
                    hits.Add(hitGridPart);
                }
                else if (dst < 0.125)
                {
                    return false;
                }
            }
            else if (hit.gameObject.layer != rotor.layer || hit.GetComponentInParent<BasePart>() != rotor.GetComponentInChildren<BasePart>())
            {
                // Links and other colliders reject the spot unless they belong to the rotor
                // itself, that is, they sit on its layer and share the BasePart found under the
                // rotor.
                return false;
            }
        }

        return true;
    }

    public GameObject FromSerializable(SerializableRotor serializable)
    {
        var newRotor = CreateRotor(serializable.Position, serializable.Forward);
        if (newRotor != null)
        {
            newRotor.SetId(serializable.Id);
            // A saved speed of 0 falls back to Rotor.DefaultSpeed, and missing keys fall back slot
            // by slot. With one saved action, slot 0 is restored and the other slots use defaults.
            newRotor.Speed = serializable.Speed != 0 ? serializable.Speed : Rotor.DefaultSpeed;
            for (int i = 0; i < BaseRotaryPart.DefaultActions.Length; i++)
            {
                newRotor.SetKey(i, serializable.Actions != null && serializable.Actions.Length > i ? (KeyCode) serializable.Actions[i] : BaseRotaryPart.DefaultActions[i]);
            }
            return newRotor.gameObject;
        }
        
        return null;
    }

    private IEnumerator GenerateJointsFromSerializable(GameObject rotor, SerializableRotor serializable)
    {
        var fixedJoints = new List<SerializableFixedJoint>(serializable.rodJoints);

        for (var attempt = 0; attempt < 10; attempt++)
        {
            yield return null;

            if (fixedJoints.Count == 0)
            {
                break;
            }

            for (var i = 0; i < fixedJoints.Count; i++)
            {
                var rod = ObjectFinder.GetRodById(fixedJoints[i].SecondaryBeamId);
                if (rod != null)
                {
                    var rotorRodJoint = rotor.AddComponent<FixedJoint>();
                    rotorRodJoint.connectedBody = rod.GetComponent<Rigidbody>();
                    
                    fixedJoints.RemoveAt(i);
                    i--;
                }
            }
        }
    }
}
