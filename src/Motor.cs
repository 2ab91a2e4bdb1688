/*
 * Drives a hinge joint as a motor from the arrow keys and fastens itself to nearby beams with
 * breakable fixed joints; it also serializes its position and its world-space axis.
 */
using System.Collections.Generic;
using UnityEngine;

public class Motor : BasePart
{
	private JointMotor motor;
	public bool IsMotored = true;
	public float Force = 1200;
	public float Speed = 500;
	public HingeJoint Joint;
	public List<FixedJoint> FixedJoints;
	public GameObject Model;

    private void Start()
    {
		Init();
		// The JointMotor is built once with Force; Update only changes its target velocity and
		// reassigns it, because Joint.motor takes a copy of the struct.
		motor = new JointMotor();
		motor.force = Force;
		Model = GetComponentInChildren<MeshRenderer>().gameObject;
    }

    private void Update()
    {
        if (IsActive && IsMotored && Joint != null)
        {
            // Up sets the target to -Speed and Down to +Speed (-500 and 500 by default); when
            // neither key is held, the motor is turned off.
            if (Input.GetKey(KeyCode.UpArrow))
            {
                motor.targetVelocity = -Speed;
                Joint.motor = motor;
                Joint.useMotor = true;
            }
            else if (Input.GetKey(KeyCode.DownArrow))
            {
                motor.targetVelocity = Speed;
                Joint.motor = motor;
                Joint.useMotor = true;
            }
            else
            {
                Joint.useMotor = false;
            }
        }
    }

    public void GenerateFixedJoints()
    {
		// Earlier fixed joints are destroyed first, so repeated calls do not stack joints.
		if (FixedJoints != null)
		{
			for (int i = 0; i < FixedJoints.Count; i++)
			{
				if (FixedJoints[i] != null)
				{
					Destroy(FixedJoints[i]);
				}
			}
		}

		FixedJoints = new List<FixedJoint>();
		// Each collider within 0.5 units whose parent chain has a Beam gets a FixedJoint to that
		// beam's Rigidbody, and each joint breaks at force 3000.
		Collider[] colls = Physics.OverlapSphere(transform.position, 0.5f);
		foreach (var coll in colls)
		{
			var beam = coll.gameObject.GetComponentInParent<Beam>();
			if (beam != null)
			{
				FixedJoint joint = gameObject.AddComponent<FixedJoint>();
				joint.connectedBody = beam.gameObject.GetComponent<Rigidbody>();
				joint.breakForce = 3000;
				FixedJoints.Add(joint);
			}
		}
	}

    public override object ToSerializable()
    {
        if (Joint != null)
        {
            // Joint.axis is in local space; multiplying it by localToWorldMatrix gives a world
            // direction, which CreateMotor turns back into a local axis on load.
            return new SerializableMotor()
            {
                Forward = Joint.transform.localToWorldMatrix * Joint.axis,
                Position = transform.position,
                Id = OwnId
            };
        }
        else
        {
            return null;
        }
    }
}
