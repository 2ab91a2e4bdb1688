/*
 * Places steering parts on beams. CreateSteering builds an object holding the model, a Rigidbody
 * and a ConfigurableJoint to the nearest beam, sliding only along local x under a spring drive. It
 * then checks overlaps with IsValidPos and fixes the part to other overlapping beams.
 * FromSerializable rebuilds a saved steering this way and restores its id and keys.
 * TryDefinePosition snaps a preview transform onto a beam's grid. IsValidPos uses layers read in
 * Start, so it depends on Start having run.
 */
using UnityEngine;

public class SteeringBuilder : MonoBehaviour {

	/// <summary>
	/// These hold layer indices from NameToLayer, not bit masks; IsValidPos shifts them into masks.
	/// </summary>
	private static LayerMask planeLayer;
	private static LayerMask fogLayer;

	// Use this for initialization
	private void Start () {
		planeLayer = LayerMask.NameToLayer("buildingPlane");
		fogLayer = LayerMask.NameToLayer("FogVolume");
	}

	public Steering CreateSteering(Vector3 position, Vector3 forward) {
		var point = position;
		// point is replaced with the spot found on the nearest beam, and the steering is placed
		// there.
		Beam beam = ObjectFinder.GetNearestBeam(position, ref point);
		if (beam != null) {
			var obj = new GameObject ("steering");
			obj.transform.parent = RoverBuilder.RoversRoot.transform;
			var steeringPrefab = Resources.Load<GameObject>("prefabs/Steering");
			Instantiate(steeringPrefab, Vector3.zero, Quaternion.identity, obj.transform);
			obj.transform.position = point;
			obj.transform.forward = forward;
			obj.AddComponent<Rigidbody>();
			obj.layer = LayerMask.NameToLayer("steering");
			var joint = obj.AddComponent<ConfigurableJoint>();
			// Past 3000 the joint breaks, after which Steering sees SteeringJoint as null.
			joint.breakForce = 3000;
			joint.connectedBody = beam.GetComponent<Rigidbody>();
			// forward expressed in local space becomes the joint's x axis, so the only free
			// motion, and Steering's targetPosition, run along the steering's forward direction.
			joint.axis = obj.transform.worldToLocalMatrix * forward;
			joint.xMotion = ConfigurableJointMotion.Free;
            joint.yMotion = ConfigurableJointMotion.Locked;
            joint.zMotion = ConfigurableJointMotion.Locked;
            joint.angularXMotion = ConfigurableJointMotion.Locked;
            joint.angularZMotion = ConfigurableJointMotion.Locked;
            joint.angularYMotion = ConfigurableJointMotion.Locked;
            joint.targetPosition = Vector3.zero;
			// The drive pulls toward targetPosition with spring 4000 and damper 100, with no force
			// limit.
			joint.xDrive = new JointDrive {
				positionSpring = 4000f,
				positionDamper = 100f,
				maximumForce = float.MaxValue
			};
			// On a failed overlap check, the whole object is destroyed and null returned. On
			// success, each overlapping beam other than the jointed one gets its own FixedJoint.
			if (IsValidPos(obj, out var hits)) {
				foreach(var hit in hits) {
					if(hit != beam) {
						var fixedJoint = obj.AddComponent<FixedJoint>();
						fixedJoint.connectedBody = hit.GetComponent<Rigidbody>();
					}
				}
				// Steering is added only after validation, then given the default key for each
				// action index.
				var steering = obj.AddComponent<Steering>();
				steering.SteeringJoint = joint;
				steering.Init();
				for(int i = 0; i < Steering.DefaultActions.Length; i++) {
					steering.SetKey(i, Steering.DefaultActions[i]);
				}
				return steering;
			}
			else {
				Destroy(obj);
			}
		}
		return null;
	}
	 
	/// <summary>
	/// Tests an axis-aligned box of the renderer's extents at the steering position, ignoring the
	/// building plane and fog layers. Beams are collected. Any other collider fails the check
	/// unless it shares the steering's layer and part, or sits on the mechanicParts layer. The
	/// method returns false at the first failure, leaving hits partly filled.
	/// </summary>
	public static bool IsValidPos(GameObject steering, out System.Collections.Generic.List<Beam> hits) {
		hits = new System.Collections.Generic.List<Beam>();
		var meshRenderer = steering.GetComponentInChildren<MeshRenderer>();
		var cols = Physics.OverlapBox(steering.transform.position, meshRenderer.bounds.extents, Quaternion.identity, ~((1 << planeLayer) | (1 << fogLayer)));
		foreach (var c in cols) {
            var beam = c.gameObject.GetComponentInParent<Beam>();
            if (beam != null) {
				hits.Add(beam);
			}
			else if(c.gameObject.layer != steering.layer || c.GetComponentInParent<BasePart>() != steering.GetComponentInChildren<BasePart>()) {
				if(c.gameObject.layer != LayerMask.NameToLayer("mechanicParts")) {
                    return false;
                }
            }
        }
        return true;
	}

    /// <summary>
    /// An even orientation aims from StartPos toward EndPos and an odd one aims the reverse. With
    /// no beam under mousePos, it returns null and leaves transform unchanged.
    /// </summary>
    public Vector3? TryDefinePosition(Vector3 mousePos, int orientation, Transform transform) {
        Vector3 pos = new Vector3();
        var obj = ObjectFinder.GetObject<Beam>(mousePos, ref pos);
        if (obj != null) {
            pos = obj.GetNearestGridPoint(pos);
            int mult = orientation % 2 == 0 ? 1 : -1;
            transform.position = pos;
            transform.LookAt(pos + mult * (obj.EndPos - obj.StartPos));
            return pos;
        }
        return null;
    }

    /// <summary>
    /// Returns null if placement fails. Keys come from the saved Actions where present, else the
    /// default for that index, so saves with fewer or no actions still get both keys.
    /// </summary>
    public GameObject FromSerializable(SerializableSteering serializable) {
		var steering = CreateSteering(serializable.Position, serializable.Forward);
		if(steering != null) {
			steering.SetId(serializable.Id);
			for(int i = 0; i < Steering.DefaultActions.Length; i++)
			steering.SetKey(i, serializable.Actions != null && serializable.Actions.Length > i ? (KeyCode)serializable.Actions[i] : Steering.DefaultActions[i]);
			return steering.gameObject;
		}
		return null;
	}
}
