/*
 * Part that follows its first hinge joint each frame and removes itself once all its joints are
 * gone; deleting it calls MakeJoint again between the parts it joined.
 */
using System.Collections.Generic;
using UnityEngine;

public class Bearing : BasePart
{
	public List<HingeJoint> Joints;
	public Beam MainBeam;
	public int Orientation;

	// Start is called before the first frame update
	void Start()
    {
		Init();
    }

    // Update is called once per frame
    void Update()
    {
		if (IsActive && Joints != null)
		{
			for (int i = Joints.Count - 1; i >= 0; i--)
			{
				if (Joints[i] == null)
				{
					Joints.RemoveAt(i);
				}
			}
			if (Joints.Count > 0)
			{
				// The anchor becomes a world offset from the joint's object with w = 0, and the
				// bearing then faces along the joint axis in world space.
				var anchoredPos = Joints[0].transform.localToWorldMatrix * Joints[0].anchor;
				transform.position = Joints[0].transform.position + (Vector3)anchoredPos;
				transform.forward = Joints[0].transform.localToWorldMatrix * Joints[0].axis;
			}
			else
			{
				Destroy(gameObject);
			}
		}
    }

	public override void OnDeletedByUser()
	{
		base.OnDeletedByUser();
		// Each remaining joint's beam loses its highlight, and MakeJoint is called again between
		// the hinged part and its connected body.
		foreach (var joint in Joints)
		{
			if(joint != null)
			{
				if(joint.connectedBody != null)
				{
					var beam = joint.connectedBody.gameObject.GetComponent<Beam>();
					if(beam != null)
					{
						beam.ConnectedBearingSelected = false;
					}
					BaseGridBuilder.MakeJoint(joint.gameObject.GetComponent<GridPart>(), joint.connectedBody.gameObject.GetComponent<GridPart>());
				}
			}
		}
	}

	private void OnDestroy()
	{
		if(Joints != null)
		{
			foreach (var joint in Joints)
			{
				// The hinge joints sit on other objects, so they are removed explicitly together
				// with the bearing.
				if(joint != null) Destroy(joint);
			}
		}
	}

	public override object ToSerializable()
	{
		return new SerializableBearing { Id = OwnId, Position = this.transform.position, Orientation = Orientation};
	}

	public override void SetSelected(bool value)
	{
		base.SetSelected(value);
		if (Joints != null)
		{
			foreach (var joint in Joints)
			{
				// Selecting the bearing highlights every beam it is hinged to.
				var beam = joint.connectedBody.gameObject.GetComponent<Beam>();
				if (beam != null)
				{
					beam.ConnectedBearingSelected = value;
				}
			}
		}
	}
}
