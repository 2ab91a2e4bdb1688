/*
 * Steers with the left and right keys. In FixedUpdate, while active, on the current rover and
 * outside building mode, it smooths a steer value toward 0.2, -0.2 or 0. That value becomes the
 * joint's target along its free x axis and turns the gear models. A missing SteeringJoint detaches
 * the part from its central unit and, in building mode, destroys it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Steering : BasePart {
    public const int LeftAction = 0;
    public const int RightAction = 1;

	public static KeyCode[] DefaultActions = new KeyCode[] { KeyCode.LeftArrow, KeyCode.RightArrow };

	public ConfigurableJoint SteeringJoint;
	private List<Transform> gears;

	private float steer;
	private float steerVelocity;

	// Use this for initialization
	void Start () {
		Init();
		var model = GetComponentInChildren<MeshRenderer>().gameObject;
		gears = new List<Transform>();
		gears.Add(model.transform.Find("Gear1"));
		gears.Add(model.transform.Find("Gear2"));
	}

	private void RotateGears(float dir) {
        foreach(var gear in gears) {
            if(gear != null) {
				// Steer stays within 0.2 in size, so the gears turn up to 72 degrees about z under
				// a fixed -90 yaw.
				gear.localRotation = Quaternion.Euler(0, -90, dir * 360);
			}
		}
    }

	void FixedUpdate () {
		if (IsActive) {
			if (GameHandler.Instance.CurrentRover != null && ConnectedCU == GameHandler.Instance.CurrentRover.ConnectionUid && !BuildingMode && SteeringJoint != null) {
				if (Input.GetKey(actions[LeftAction])) {
                    // Holding a key eases toward the limit with a 0.2 s smooth time; with no key
                    // held, it returns to 0 slightly faster, at 0.15 s.
                    steer = Mathf.SmoothDamp(steer, 0.2f, ref steerVelocity, 0.2f);
				} else if (Input.GetKey(actions[RightAction])) {
                    steer = Mathf.SmoothDamp(steer, -0.2f, ref steerVelocity, 0.2f);
				} else {
                    steer = Mathf.SmoothDamp(steer, 0, ref steerVelocity, 0.15f);
                }
                SteeringJoint.targetPosition = new Vector3(steer, 0, 0);
                RotateGears(steer);

			}
            if(SteeringJoint == null) {
				ConnectedCU = null;
				if (BuildingMode) {
					Destroy(gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Returns null once the joint is gone. Forward turns the joint axis back into a world
	/// direction, which FromSerializable passes to CreateSteering.
	/// </summary>
	public override object ToSerializable() {
		if (SteeringJoint != null) {
			return new SerializableSteering {
				Forward = SteeringJoint.transform.localToWorldMatrix * SteeringJoint.axis,
				Position = transform.position,
				Id = OwnId,
				Actions = actions.Select(a => (int)a).ToArray()
			};
		}
		return null;
	}
}
