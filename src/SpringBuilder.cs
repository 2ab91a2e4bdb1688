/*
 * Creates spring parts and turns them into a physics SpringJoint between their start and end
 * beams.
 */
using UnityEngine;

public class SpringBuilder : MechanicBuilder {
	public GameObject SpringPrefab;

	// Use this for initialization
	void Start () {
		Init();
	}

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// A spring with both ends on one beam, or with either beam missing, triggers Error and returns
	/// false. minDistance and maxDistance both equal the drawn length, so the spring rests at that
	/// length. The anchors are the world endpoints converted into each beam's local space, which is
	/// why autoConfigureConnectedAnchor is off.
	/// </summary>
	public override bool MakeJoint(MechanicPart spring) {
		if (spring.endBeam == spring.startBeam || spring.startBeam == null || spring.endBeam == null) {
			Error();
			return false;
		}
		var dist = (spring.EndPos - spring.StartPos).magnitude;
		var springJoint = spring.startBeam.gameObject.AddComponent<SpringJoint>();
		springJoint.enableCollision = true;
		springJoint.connectedBody = spring.endBeam.GetComponent<Rigidbody>();
		springJoint.minDistance = dist;
		springJoint.maxDistance = dist;
		springJoint.spring = 800;
		springJoint.damper = 10;
		springJoint.autoConfigureConnectedAnchor = false;
		springJoint.anchor = spring.startBeam.transform.worldToLocalMatrix.MultiplyPoint(spring.StartPos);
		springJoint.connectedAnchor = spring.endBeam.transform.worldToLocalMatrix.MultiplyPoint(spring.EndPos);
		spring.Joint = springJoint;
		return true;
	}

    /// <summary>
    /// The returned spring has only its start beam and position; endBeam and EndPos must be set
    /// before MakeJoint can succeed.
    /// </summary>
    public override MechanicPart CreateMechanic(Vector3 pos, Beam startBeam) {
        var parentSpring = Instantiate(SpringPrefab, RoverBuilder.RoversRoot.transform);
        var springScriptNew = parentSpring.GetComponent<Spring>();
		springScriptNew.startBeam = startBeam;
		springScriptNew.StartPos = pos;
		return springScriptNew;
    }
}
