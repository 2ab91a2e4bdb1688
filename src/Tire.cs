/*
 * Drives a tire wheel. When motored, jointed, active, on the current rover and outside building
 * mode, its motor spins at GetTargetVelocity(-1) while the forward key is held, or at
 * GetTargetVelocity(1) for backward, and is switched off otherwise. As with Steering, a lost joint
 * detaches it from its central unit and, in building mode, destroys it.
 */
using System.Linq;

public class Tire : BaseRotaryPart {
	public const float DefaultSpeed = 500f;

	/// <summary>
	/// Returned through the GetForce override; 10000 unless changed on the instance.
	/// </summary>
	public float Force = 10000f;

	protected override float GetForce() {
		return Force;
	}

	void FixedUpdate () {
		if (IsActive) {

			if (GameHandler.Instance.CurrentRover != null && ConnectedCU == GameHandler.Instance.CurrentRover.ConnectionUid && !BuildingMode) {
				if (IsMotored && Joint != null) {
					if (UnityEngine.Input.GetKey(GetActionKey(ForwardAction))) {
						motor.targetVelocity = GetTargetVelocity(-1);
						Joint.motor = motor;
						Joint.useMotor = true;
						RoverSoundEffects.Instance.PlayMotor();
					}
					else if (UnityEngine.Input.GetKey(GetActionKey(BackwardAction))) {
						motor.targetVelocity = GetTargetVelocity(1);
						Joint.motor = motor;
						Joint.useMotor = true;
						RoverSoundEffects.Instance.PlayMotor();
					}
					else {
						Joint.useMotor = false;
					}
				}
			}
			else {
				// Outside the current rover's control or in building mode, the motor is switched
				// off so the wheel turns freely.
				if (Joint != null)
				Joint.useMotor = false;
			}
			if(Joint == null) {
				ConnectedCU = null;
				if (BuildingMode) {
					Destroy(gameObject);
				}
			}
		}
	}

	/// <summary>
	/// Saves Speed alongside the keys and returns null once the joint is gone.
	/// </summary>
	public override object ToSerializable() {
		if (Joint != null) {
			return new SerializableTire {
				Forward = Joint.transform.localToWorldMatrix * Joint.axis,
				Position = transform.position,
				Id = OwnId,
				Actions = actions.Select(a => (int)a).ToArray(),
				Speed = Speed
            };
        }
		return null;
	}
}
