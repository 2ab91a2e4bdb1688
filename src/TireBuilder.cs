/*
 * Creates tires hinged to the nearest grid part, rejects any that overlap other geometry, and
 * rebuilds tires from saved data. Start caches layer indices into static fields that IsValidPos
 * uses in its raycast mask, so a TireBuilder must have started before any validation. CreateTire
 * snaps the position to a part, builds the object with a Rigidbody, HingeJoint and Tire component,
 * applies the default speed and keys, then destroys the tire if IsValidPos fails. FromSerializable
 * goes through CreateTire and then overwrites the id, keys and speed with the saved values.
 */
using System.Collections.Generic;
using UnityEngine;

public class TireBuilder : MonoBehaviour {

    static LayerMask planeLayer;
    static LayerMask fogLayer;
    static LayerMask draggableLayer;

    void Start() {
        planeLayer = LayerMask.NameToLayer("buildingPlane");
        fogLayer = LayerMask.NameToLayer("FogVolume");
        draggableLayer = LayerMask.NameToLayer("draggable");
    }

    public Tire CreateTire(Vector3 position, Vector3 forward) {

        var tirePosition = position;
        // The snapped point is written into tirePosition through ref. With no part nearby, nothing
        // is created and the method returns null.
        var part = ObjectFinder.GetNearestGridPart(position, ref tirePosition, null);
        if (part != null) {

            var tire = new GameObject("tire");
            tire.transform.parent = RoverBuilder.RoversRoot.transform;
            var tirePrefab = (GameObject)Resources.Load("prefabs/Tire");
            // The prefab is spawned while the parent is still at the world origin, so it sits at
            // the parent's local origin and follows it when the parent is moved.
            Instantiate(tirePrefab, new Vector3(), Quaternion.identity, tire.transform);
            tire.transform.position = tirePosition;
            tire.transform.forward = forward;
            tire.AddComponent<Rigidbody>();
            var tireJoint = tire.AddComponent<HingeJoint>();
            tireJoint.breakForce = 3000f;
            tireJoint.connectedBody = part.GetComponent<Rigidbody>();
            // The hinge axis is in the tire's local space. The Vector3 converts to a Vector4 with
            // w of 0, so the matrix's translation is ignored and only rotation and scale apply.
            tireJoint.axis = tire.transform.worldToLocalMatrix * forward;
            var tireControl = tire.AddComponent<Tire>();

            tireControl.Joint = tireJoint;
            tire.layer = LayerMask.NameToLayer("tires");
            tireControl.Init();
            tireControl.Speed = Tire.DefaultSpeed;
            for (int i = 0; i < BaseRotaryPart.DefaultActions.Length; i += 1) {
                tireControl.SetKey(i, BaseRotaryPart.DefaultActions[i]);
            }
            // Validation runs after full setup, and a rejected tire is destroyed. Callers
            // therefore get null both for no grid part and for an overlapping position.
            if (!IsValidPos(part, tire.transform)) {
                GameObject.Destroy(tire);
                return null;
            }

            return tireControl;
        }

        return null;
    }

    public Vector3? TryDefinePosition(Vector3 mousePos, int orientation, Transform transform) {
        var position = new Vector3();
        var part = ObjectFinder.GetObject<GridPart>(mousePos, ref position);
        if (part != null) {
            position = part.GetNearestGridPoint(position);
            // Even orientations face along the part's start-to-end direction, and odd ones face
            // the reverse. For example, 3 gives -1.
            var dir = orientation % 2 == 0 ? 1 : -1;
            transform.position = position;
            transform.LookAt(position + dir * (part.EndPos - part.StartPos));
            return position;
        }
        return null;
    }

    public static bool IsValidPos(GridPart part, Transform transform) {

        if (part == null) {
            return true;
        }
        // The tire's own collider is disabled so the rays cannot hit the tire itself. It is
        // re-enabled before both returns below.
        var myCollider = transform.GetComponentInChildren<Collider>();
        if (myCollider != null) {
            myCollider.enabled = false;
        }
        var collider = part.GetComponentInChildren<Collider>();
        var colliders = new List<Collider>();

        var tireRadius = 0.7f;
        var rayCount = 30;
        for (float widthOffset = -0.2f; widthOffset <= 0.2f; widthOffset += 0.1f) {
            for (int i = 0; i < rayCount; i += 1) {
                var pos = transform.position + transform.forward * widthOffset * 0.8f;
                // The 30 rays per slice are spaced 12 degrees apart around the rim.
                var angle = (float)i / rayCount * 2 * Mathf.PI;
                var rimOffset = new Vector3(Mathf.Cos(angle) * tireRadius, Mathf.Sin(angle) * tireRadius, widthOffset * 0.6f);
                rimOffset = transform.localToWorldMatrix * rimOffset;
                RaycastHit hit;
                // Each ray starts on a rim circle of radius 0.7 and points inward. It covers 80%
                // of the way toward the centre, so at unit scale a ray is about 0.56 long.
                var ray = new Ray(pos + rimOffset, -rimOffset * 0.8f);
                Debug.DrawRay(pos + rimOffset, -rimOffset * 0.8f, Color.blue);
                var rayLength = rimOffset.magnitude * 0.8f;
                // The three fields hold layer indices from NameToLayer, so each is shifted into a
                // bit to build the mask; any hit outside those three layers means the tire
                // overlaps something.
                var notValid = Physics.Raycast(ray, out hit, rayLength, ~(1 << planeLayer | 1 << fogLayer | 1 << draggableLayer));
                if (notValid) {
                    if (myCollider != null) {
                        myCollider.enabled = true;
                    }
                    return false;
                }
            }
        }
        if (myCollider != null) {
            myCollider.enabled = true;
        }
        return true;
    }

    public GameObject FromSerializable(SerializableTire serializable) {
        var tire = CreateTire(serializable.Position, serializable.Forward);
        if (tire != null) {
            tire.SetId(serializable.Id);
            for (int i = 0; i < BaseRotaryPart.DefaultActions.Length; i += 1) {
                // Missing or short saved Actions fall back per slot to the matching default key.
                tire.SetKey(i, (KeyCode)(serializable.Actions != null && serializable.Actions.Length > i ? serializable.Actions[i] : (int)BaseRotaryPart.DefaultActions[i]));
            }
            // A saved speed of 0 is treated as unset and replaced by the default speed.
            tire.Speed = serializable.Speed == 0 ? Tire.DefaultSpeed : serializable.Speed;
            return tire.gameObject;
        } else {
            return null;
        }
    }
}
