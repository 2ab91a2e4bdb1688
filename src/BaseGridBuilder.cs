/*
 * Turns a press, drag and release into a placed grid part, then ties it into the structure with
 * physics joints. OnStart snaps the press point, notes the nearest existing part and spawns a
 * hidden preview through the subclass's CreatePart. OnHold stretches the preview between the start
 * and the current snapped point. OnEnd rejects or finalizes it, and ConnectPartToOtherGridParts
 * then joins it to the parts it overlaps. The calls share startPos, startConnection and _tempPart,
 * so OnStart must come first, and OnHold and OnEnd leave the part alone until OnStart has set
 * _tempPart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class BaseGridBuilder : MonoBehaviour, IBuilder
{
	protected Vector3 startPos;
	protected Vector3 endPos;
	/// <summary>
	/// Nearest existing part at the press point; OnEnd compares it with the part found at the
	/// release point.
	/// </summary>
	GridPart startConnection;
	GridPart endConnection;
	/// <summary>
	/// The part being drawn; null before a gesture or when the start did not snap, which turns
	/// OnHold into a no-op and makes HasPart false.
	/// </summary>
	protected GameObject _tempPart;
	/// <summary>
	/// Index into Prefabs that OnStart passes to CreatePart.
	/// </summary>
	public int CurrentIndex;

	private LayerMask planeLayer;
	private LayerMask fogVolumeLayer;

	private void Start()
	{
		// NameToLayer returns a layer index; ConnectPartToOtherGridParts shifts these
		// indices into bits.
		planeLayer = LayerMask.NameToLayer("buildingPlane");
		fogVolumeLayer = LayerMask.NameToLayer("FogVolume");
	}

	public abstract GameObject CreatePart(Vector3 start, int index);

	public abstract void FinalizePartObj(GameObject partObj, Vector3 startPosition, Vector3 endPosition);
	public List<GameObject> Prefabs = new List<GameObject>();

	/// <summary>
	/// Snaps a pointer position to the grid; null means no valid point, and the On* methods hand
	/// that null back to the caller.
	/// </summary>
	protected virtual Vector3? GetWorldPosition(Vector3 mousePos)
	{
		return Grid.GetGridPosition(mousePos);
	}

	public Vector3? OnStart(Vector3 position)
	{
		// Cleared first so a start point that fails to snap leaves HasPart false.
		_tempPart = null;
		var worldPos = GetWorldPosition(position);
		if (worldPos != null)
		{
			var conn = Vector3.zero;
			startConnection = ObjectFinder.GetNearestGridPart(worldPos.Value, ref conn, null);
			startPos = worldPos.Value;
			_tempPart = CreatePart(startPos, CurrentIndex);
			_tempPart.GetComponentInChildren<BasePart>().Init();
			// Hidden until OnHold sees the pointer leave the start point, so a click with no drag
			// shows nothing.
			_tempPart.GetComponentInChildren<Renderer>().enabled = false;
		}
		return worldPos;
	}

	public Vector3? OnHold(Vector3 position)
	{
		var worldPos = GetWorldPosition(position);
		if (_tempPart != null && worldPos != null) { 
			MovePart(startPos, worldPos.Value, _tempPart);
			// Any nonzero length reveals the part, and it stays visible even if the pointer
			// returns to the start.
			if ((startPos - worldPos.Value).magnitude > 0f)
			{
				_tempPart.GetComponentInChildren<Renderer>().enabled = true;
			}
		}
		return worldPos;
	}

	public Vector3? OnEnd(Vector3 position)
	{
		var worldPos = GetWorldPosition(position);
		if (_tempPart != null && worldPos != null) {
			endPos = worldPos.Value;
			var conn = Vector3.zero;
			endConnection = ObjectFinder.GetNearestGridPart(worldPos.Value, ref conn, null);
			// Refused when both ends land by the same non-null part, or when the part would be
			// shorter than 0.25; e.g. start (0,0,0) and end (0,0,0.2) gives 0.2 and the preview is
			// destroyed.
			if ((startConnection != null && startConnection == endConnection) || ((endPos - startPos).magnitude < 0.25f))
			{
				Error();
				_tempPart = null;
				return null;
			}
			FinalizePartObj(_tempPart, startPos, endPos);
			// Connecting comes after FinalizePartObj because the overlap box is taken from the
			// finished part's position, rotation and size.
			bool success = ConnectPartToOtherGridParts(_tempPart.GetComponent<GridPart>());
			_tempPart = null;
			// On success the end point is returned; on failure ConnectPartToOtherGridParts has
			// already destroyed the part.
			return success ? endPos : default(Vector3?);
		}

		if (_tempPart != null)
		{
			Error();
		}

		return null;
	}

	public bool HasPart()
	{
		return _tempPart != null;
	}

	public float GetPartLength()
	{
		var gridpart = (_tempPart != null) ? _tempPart.GetComponent<GridPart>() : null;
		// Length comes from the GridPart's StartPos and EndPos fields rather than from the preview
		// transform; 0 when nothing is being drawn or there is no GridPart.
		return (gridpart != null) ? (gridpart.EndPos - gridpart.StartPos).magnitude : 0;
	}

	public void MovePart(Vector3 start, Vector3 end, GameObject part)
	{
		// Centre at the midpoint, facing the end: start (0,0,0) and end (0,0,2) put the part at
		// (0,0,1) and pass length 2 to SetPartScale.
		SetScale((start - end).magnitude, part);
		part.transform.position = (start + end) / 2;
		part.transform.LookAt(end);
	}

	public void SetScale(float magnitude, GameObject part)
	{
		part.GetComponent<GridPart>().SetPartScale(magnitude);
	}


	/// <summary>
	/// Chooses a joint from the runtime types of both parts. Rod-rod and rod-link pairs are
	/// refused, and pairs not listed return false. Argument order matters for rods and beams: a rod
	/// first gets a fixed joint, while a beam first gets a hinge on the rod.
	/// ConnectPartToOtherGridParts passes the new part first.
	/// </summary>
	public static bool MakeJoint(GridPart a, GridPart b)
	{
		if(a is Rod && b is Rod)
		{
			return false; //rods should not be connected with each other
		}else if (a is Rod && b is Link)
		{
			return false; //rods should not be connected with links
		}
		else if (a is Link && b is Rod)
		{
			return false; //rods should not be connected with links
		} else if(a is Rod && b is Beam)
		{
			return MakeFixedJoint((Rod)a, (Beam)b);
		} else if (a is Beam && b is Rod)
		{
			return MakeHingeJoint((Rod)b, (Beam)a);
		} else if (a is Beam && b is Beam)
		{
			return MakeFixedJoint((Beam)a, (Beam)b);
		} else if (a is Link && b is Link)
		{
			return MakeLinkJoint((Link)a, (Link)b);
		} else if(a is Beam && b is Link)
		{
			return MakeLinkJoint((Link)b, (Beam)a);
		} else if(a is Link && b is Beam)
		{
			return MakeLinkJoint((Link)a, (Beam)b);
		}

		return false;
	}

	/// <summary>
	/// Joins two links only when they are not on one line and their cross point lies within 0.25 of
	/// either end of a; a crossing near the middle of a returns false.
	/// </summary>
	public static bool MakeLinkJoint(Link a, Link b)
	{
		if (!Utils.IsSameLinePartially(a.StartPos, a.EndPos, b.StartPos, b.EndPos))
		{
			var pos = GridPart.CrossPoint(a, b);
			if ((pos - a.EndPos).magnitude < 0.25f || (pos - a.StartPos).magnitude < 0.25f)
			{
				// Added to a and pulling on b's Rigidbody. Position and z twist are locked; x and
				// y swing up to 30 degrees against a spring, and the joint breaks above 3000 force
				// or 500 torque.
				var cj = a.gameObject.AddComponent<ConfigurableJoint>();
				cj.xMotion = ConfigurableJointMotion.Locked;
				cj.yMotion = ConfigurableJointMotion.Locked;
				cj.zMotion = ConfigurableJointMotion.Locked;
				cj.angularXMotion = ConfigurableJointMotion.Limited;
				cj.angularYMotion = ConfigurableJointMotion.Limited;
				cj.angularZMotion = ConfigurableJointMotion.Locked;
				cj.angularYLimit = new SoftJointLimit { limit = 30, bounciness = 0};
				cj.angularZLimit = new SoftJointLimit { limit = 30, bounciness = 0};
				cj.highAngularXLimit = new SoftJointLimit { limit = 30, bounciness = 0 };
				cj.lowAngularXLimit = new SoftJointLimit { limit = -30, bounciness = 0 };
				cj.angularXLimitSpring = new SoftJointLimitSpring { spring = 200, damper = 10 };
				cj.angularYZLimitSpring = new SoftJointLimitSpring { spring = 200, damper = 10 };
				cj.connectedBody = b.GetComponent<Rigidbody>();
				// The offset from a's origin becomes a Vector4 with w = 0, so the matrix applies
				// only rotation and scale and gives the anchor in a's local space.
				cj.anchor = a.transform.worldToLocalMatrix * (pos - a.transform.position);
				cj.autoConfigureConnectedAnchor = true;
				cj.breakForce = 3000;
				cj.breakTorque = 500;

				var jointPrefab = Resources.Load<GameObject>("prefabs/LinkJoint");
				var jointObject = GameObject.Instantiate(jointPrefab, GridPart.CrossPoint(a, b), Quaternion.identity, a.transform);
				var scale = UnityEngine.Random.Range(0.99f, 1.01f);
				jointObject.transform.localScale = new Vector3(scale, scale, scale);
				var jointModel = jointObject.AddComponent<JointModel>();
				// The spawned model is handed the joint it represents.
				jointModel.Joint = cj;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Unlike the link-link case there is no end-distance check, so any non-collinear link and beam
	/// connect; all three swing axes are limited to 60 degrees and the break force is 6000.
	/// </summary>
	public static bool MakeLinkJoint(Link a, Beam b)
	{
		if (!Utils.IsSameLinePartially(a.StartPos, a.EndPos, b.StartPos, b.EndPos))
		{
			var pos = (GridPart.CrossPoint(a, b) - a.transform.position);
			var cj = a.gameObject.AddComponent<ConfigurableJoint>();
			cj.xMotion = ConfigurableJointMotion.Locked;
			cj.yMotion = ConfigurableJointMotion.Locked;
			cj.zMotion = ConfigurableJointMotion.Locked;
			cj.angularXMotion = ConfigurableJointMotion.Limited;
			cj.angularYMotion = ConfigurableJointMotion.Limited;
			cj.angularZMotion = ConfigurableJointMotion.Limited;
			cj.angularYLimit = new SoftJointLimit { limit = 60, bounciness = 0 };
			cj.angularZLimit = new SoftJointLimit { limit = 60, bounciness = 0 };
			cj.highAngularXLimit = new SoftJointLimit { limit = 60, bounciness = 0 };
			cj.lowAngularXLimit = new SoftJointLimit { limit = -60, bounciness = 0 };
			cj.angularXLimitSpring = new SoftJointLimitSpring { spring = 200, damper = 10 };
			cj.angularYZLimitSpring = new SoftJointLimitSpring { spring = 200, damper = 10 };
			cj.connectedBody = b.GetComponent<Rigidbody>();
			cj.anchor = a.transform.worldToLocalMatrix * pos;
			cj.axis = Vector3.forward;
			cj.secondaryAxis = b.transform.worldToLocalMatrix * a.transform.forward;
			cj.autoConfigureConnectedAnchor = true;
			cj.breakForce = 6000;

			var jointPrefab = Resources.Load<GameObject>("prefabs/LinkJoint");
			var jointObject = GameObject.Instantiate(jointPrefab, GridPart.CrossPoint(a, b), Quaternion.identity, a.transform);
			var scale = UnityEngine.Random.Range(0.99f, 1.01f);
			jointObject.transform.localScale = new Vector3(scale, scale, scale);
			var jointModel = jointObject.AddComponent<JointModel>();
			jointModel.Joint = cj;
			return true;
		}
		return false;
	}

	/// <summary>
	/// The hinge axis runs along the rod itself, so the beam turns about the rod at their cross
	/// point.
	/// </summary>
	public static bool MakeHingeJoint(Rod a, Beam b)
	{
		if (!Utils.IsSameLinePartially(a.StartPos, a.EndPos, b.StartPos, b.EndPos))
		{
			var hj = a.gameObject.AddComponent<HingeJoint>();
			hj.connectedBody = b.GetComponent<Rigidbody>();
			var pos = (GridPart.CrossPoint(a, b) - a.transform.position);
			hj.anchor = a.transform.worldToLocalMatrix * pos;
			// The rod's direction is converted to its local frame with w = 0, the same way as the
			// anchor.
			hj.axis = a.transform.worldToLocalMatrix * (a.EndPos - a.StartPos).normalized;
			hj.autoConfigureConnectedAnchor = true;
			hj.breakForce = 6000;

			var jointPrefab = Resources.Load<GameObject>("prefabs/HingeJoint");
			var jointObject = GameObject.Instantiate(jointPrefab, GridPart.CrossPoint(a, b), a.transform.rotation, a.transform);
			var jointModel = jointObject.AddComponent<JointModel>();
			jointModel.Joint = hj;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Strength depends on the larger Index of the two parts: only when both are 0 are the values
	/// 2000 torque and 8000 force; e.g. indices 0 and 1 give max 1 and the weaker 400 and 1200.
	/// </summary>
	public static bool MakeFixedJoint(GridPart a, Beam b)
	{
		if (!Utils.IsSameLinePartially(a.StartPos, a.EndPos, b.StartPos, b.EndPos))
		{
			var fj = a.gameObject.AddComponent<FixedJoint>();
			fj.connectedBody = b.GetComponent<Rigidbody>();
			var index = Mathf.Max(a.Index, b.Index);
			fj.breakTorque = (index == 0) ? 2000f : 400;
			fj.breakForce = (index == 0) ? 8000f : 1200;

			var jointPrefab = Resources.Load<GameObject>("prefabs/FixedJoint");
			var jointObject = GameObject.Instantiate(jointPrefab, GridPart.CrossPoint(a, b), Quaternion.identity, a.transform);
			var jointModel = jointObject.AddComponent<JointModel>();
			var scale = UnityEngine.Random.Range(0.99f, 1.01f);
			jointObject.transform.localScale = new Vector3(scale, scale, scale);
			jointModel.Joint = fj;
			return true;
		}

		return false;
	}

	private void Error()
	{
		if(_tempPart != null)
		{
			Destroy(_tempPart);
		}
	}

	/// <summary>
	/// The result is the outcome of the last connecting or refusing collider. A neighbour whose
	/// joint fails, or a non-part collider outside mechanicParts that the part cannot attach to,
	/// stops the scan with false. Overlapping nothing also gives false. On false the new part, with
	/// any joints already added to it, is destroyed. Inactive parts are skipped.
	/// </summary>
	public bool ConnectPartToOtherGridParts(GridPart part)
	{
		bool success = false;
		// OverlapBox takes half extents, hence the halving; the mask keeps every layer but the
		// two, e.g. layer indices 8 and 9 clear only bits 1<<8 and 1<<9.
		var colliders = Physics.OverlapBox(part.transform.position, (part.GetBoundingBox()) / 2, part.transform.rotation, ~((1 << planeLayer.value) | (1 << fogVolumeLayer.value)));
		foreach (var collider in colliders)
		{
			var partModel = collider.gameObject.GetComponentInParent<GridPart>();
			if (partModel != null && partModel.gameObject != part.gameObject)
			{
				if (!partModel.IsActive)
				{
					continue;
				}
				success = MakeJoint(part, partModel);
				if (!success)
				{
					break;
				}
			} else if(part.TryConnectToObject(collider.gameObject))
			{
				success = true;
			} else if(partModel == null && collider.gameObject.layer != LayerMask.NameToLayer("mechanicParts"))
			{
				success = false;
				break;
			}
		}

		if (!success)
		{
			Error();
			// Joints that other parts already made to the refused part go with it.
			FindObjectOfType<RoverBuilder>().CheckJoints();
		}

		return success;
	}
}
