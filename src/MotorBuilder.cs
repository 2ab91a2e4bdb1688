/*
 * Places motors on rods. TryDefinePosition moves a preview transform to a rod grid point under the
 * cursor and aims it along the rod. CreateMotor builds the motor object, hinges it to the nearest
 * rod and fixes it to nearby beams, and FromSerializable rebuilds saved motors through
 * CreateMotor.
 */
using UnityEngine;

public class MotorBuilder : MonoBehaviour
{

	private void Start()
	{
	}

	public Motor CreateMotor(Vector3 position, Vector3 forward)
	{
		Vector3 rodPointPos = position;
		// Only rods within ObjectFinder.snapThreshold of the position count; otherwise no motor is
		// made and null is returned.
		Rod rod = ObjectFinder.GetNearestRod(position, ref rodPointPos, null);
		if (rod != null)
		{
			GameObject container = new GameObject("motor");
			container.transform.parent = RoverBuilder.RoversRoot.transform;
			var motorPrefab = Resources.Load<GameObject>("prefabs/Motor");
			// The prefab sits at the container's origin, so moving the container moves the model
			// with it.
			Instantiate(motorPrefab, new Vector3(), Quaternion.identity, container.transform);
			container.transform.position = rodPointPos;
			container.transform.forward = forward;

			container.AddComponent<Rigidbody>();
			HingeJoint joint = container.AddComponent<HingeJoint>();
			joint.breakForce = 3000;
			joint.connectedBody = rod.GetComponent<Rigidbody>();
			// Converts the world forward into the container's local space; since the container was
			// just aimed along forward, the result is its local Z direction.
			joint.axis = container.transform.worldToLocalMatrix * forward;
			var motor = container.AddComponent<Motor>();
			motor.Joint = joint;

			container.layer = LayerMask.NameToLayer("motors");

			motor.Init();
			// Runs after the container has been positioned, because it searches for beams around
			// the motor's position.
			motor.GenerateFixedJoints();

			return motor;
		}
		else
		{
			return null;
		}
	}

	public Vector3? TryDefinePosition(Vector3 mousePos, Transform transform)
    {
		Vector3 worldPos = new Vector3();
        Rod rod = ObjectFinder.GetObject<Rod>(mousePos, ref worldPos);
        if (rod != null)
        {
            worldPos = rod.GetNearestGridPoint(worldPos);
            transform.position = worldPos;
            // Aims the preview along the rod's start-to-end direction.
            transform.LookAt(worldPos + (rod.EndPos - rod.StartPos));
            return worldPos;
        }
        else
        {
            return null;
        }
    }

	public GameObject FromSerializable(SerializableMotor serializable)
	{
		// Returns null when no rod lies within snapThreshold of the saved position.
		Motor motor = CreateMotor(serializable.Position, serializable.Forward);
		if (motor != null)
		{
			motor.SetId(serializable.Id);
			return motor.gameObject;
		}
		else
		{
			return null;
		}
	}
}
