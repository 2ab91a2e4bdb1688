/*
 * Straight structural part that saves its fixed joints to other beams and can attach itself to a
 * rotor, steering unit or central unit that it touches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Beam : GridPart
{
	public bool ConnectedBearingSelected;

    // Start is called before the first frame update
    void Start()
    {
		Init();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

	public override object ToSerializable()
	{
		var joints = new List<SerializableFixedJoint>();
		foreach (var joint in GetComponents<FixedJoint>())
		{
			// Joints whose body is gone are skipped; each entry stores this beam's full Id and the
			// partner's OwnId.
			if (joint.connectedBody != null)
				joints.Add(new SerializableFixedJoint(Id, joint.connectedBody.GetComponent<Beam>().OwnId, joint.breakForce, joint.breakTorque));
		}
		return new SerializableBeam(OwnId, StartPos, EndPos, Index, joints);
	}

	/// <summary>
	/// Every kind is checked in turn, so one object can yield several joints, and the result is
	/// true if any was made.
	/// </summary>
	public override bool TryConnectToObject(GameObject obj)
	{
		var success = false;
		var rotor = obj.GetComponentInParent<Rotor>();
		List<GridPart> validParts;
		if (rotor != null && RotorBuilder.IsValidPos(rotor.gameObject, out validParts) && validParts.Contains(this))
		{
			RotorBuilder.CreateFixedJoint(rotor, this);
			success = true;
		}
		var steering = obj.GetComponentInParent<Steering>();
		List<Beam> validSteeringBeams;
		if(steering != null && SteeringBuilder.IsValidPos(steering.gameObject, out validSteeringBeams) && validSteeringBeams.Contains(this))
		{
			var beam = steering.SteeringJoint.connectedBody.GetComponent<Beam>();
			Vector3 intersection;
			var isCross = Utils.LineLineIntersection(out intersection, StartPos, EndPos - StartPos, beam.StartPos, beam.EndPos - beam.StartPos);
			var length = (EndPos - StartPos).magnitude;
			// Projection of the crossing onto this beam. The beam attaches only if it does not
			// cross the steering's beam within its own length; e.g. length 4 with the crossing 5
			// along gives 5 > 4 and attaches.
			var distAlong = Vector3.Dot(EndPos - StartPos, intersection - StartPos) / length;
			if (!isCross || distAlong > length || distAlong < 0){
				var joint = steering.gameObject.AddComponent<FixedJoint>();
				joint.connectedBody = GetComponent<Rigidbody>();
				success = true;
			}
		}
		var cu = obj.GetComponentInParent<CentralUnit>();
		if(cu != null)
		{
			cu.CreateJoint(this.gameObject);
			success = true;
		}

		return success;
	}

	public override void CheckColoring()
	{
		base.CheckColoring();
		if (ConnectedBearingSelected)
		{
			// Adds an extra tint on top of the colour base.CheckColoring has just set.
			GetComponentInChildren<Renderer>().material.color = GetComponentInChildren<Renderer>().material.color + new Color(0.2f, 0.4f, 0);
		}
	}
}
