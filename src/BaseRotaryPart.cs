/*
 * Shared setup for hinge-driven parts, with action 0 forward, action 1 backward and the arrow keys
 * as defaults.
 */
using UnityEngine;

public abstract class BaseRotaryPart : BasePart
{
	public const int ForwardAction = 0;
	public const int BackwardAction = 1;

	protected JointMotor motor;
	public HingeJoint Joint;

	public GameObject Model;

	public float Speed { get; set; }
	public bool IsMotored = true;

	protected void Start()
	{
		Init();
		motor = new JointMotor
		{
			force = GetForce()
		};
		Model = GetComponentInChildren<Collider>().gameObject;
		if(Joint != null)
		{
			// Gives the connected body a mass of at least 1.5.
			Joint.connectedBody.mass = Mathf.Max(1.5f, Joint.connectedBody.mass);
		}
	}

	protected  virtual float GetTargetVelocity(int dir)
	{
		// Aims 100 past the current joint velocity, then caps at Speed; e.g. dir 1, velocity 20
		// and Speed 50 gives 50.
		return Mathf.Clamp(dir * 100 + Joint.velocity, -Speed, Speed);
	}

	protected abstract float GetForce();

	public static KeyCode[] DefaultActions = new[] { KeyCode.UpArrow, KeyCode.DownArrow };
}
