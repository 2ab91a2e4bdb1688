/*
 * Draws beams. While a beam is being drawn, the end snaps relative to its start. The finished beam
 * gets a collider, a renderer and a mass from its length. Saved beams are rebuilt, and their fixed
 * joints are restored once their partner beams exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BeamBuilder : BaseGridBuilder
{
	protected override Vector3? GetWorldPosition(Vector3 mousePos)
	{
		if (_tempPart != null)
		{
			return Grid.Get45GridPosition(startPos, mousePos);
		}
		else
		{
			return Grid.GetGridPosition(mousePos);
		}
	}

	public override void FinalizePartObj(GameObject beamObj, Vector3 startPosition, Vector3 endPosition)
	{
		SetScale((startPosition - endPosition).magnitude, beamObj);
		beamObj.transform.position = (startPosition + endPosition) / 2;
		beamObj.transform.LookAt(endPosition);
		beamObj.GetComponentInChildren<Collider>().enabled = true;
		beamObj.GetComponentInChildren<Renderer>().enabled = true;
		var beam = beamObj.GetComponent<Beam>();
		beam.StartPos = startPosition;
		beam.EndPos = endPosition;
		// Mass is length times 0.6 for CurrentIndex 0 and 0.4 otherwise, with Beam.MinMass as the
		// floor; e.g. length 3 at index 0 gives 1.8.
		var massMod = CurrentIndex == 0 ? 0.6f : 0.4f;

		beamObj.GetComponent<Rigidbody>().mass = Mathf.Max(Beam.MinMass, ((startPosition - endPosition).magnitude * massMod));
		beam.Init();
	}

	public override GameObject CreatePart(Vector3 start, int index)
	{
		var go = Instantiate(Prefabs[index], RoverBuilder.RoversRoot.transform);
		// The preview starts kinematic and without a collider, so it neither falls nor hits
		// anything; FinalizePartObj turns the collider back on.
		go.GetComponentInChildren<Collider>().enabled = false;
		go.GetComponent<Rigidbody>().isKinematic = true;
		go.transform.position = start;
		go.GetComponent<Beam>().Index = index;
		return go;
	}

	public GameObject FromSerializable(SerializableBeam serializable)
	{
		var part = CreatePart(serializable.StartPos, serializable.Index);
		part.GetComponent<Beam>().SetId(serializable.Id);
		FinalizePartObj(part, serializable.StartPos, serializable.EndPos);
		StartCoroutine(GenerateJointsFromSerializable(part, serializable));
		return part;
	}

	private IEnumerator GenerateJointsFromSerializable(GameObject mainBeam, SerializableBeam serializable)
	{
		var fixedJoints = new
			List<SerializableFixedJoint>(serializable.FixedJoints);
		// Retried over up to ten frames because partner beams may be created later; entries still
		// unresolved after that are dropped.
		for (int attempt = 0; attempt < 10; attempt++)
		{
			yield return null;
			if (fixedJoints.Count == 0) break;
			for (int j = 0; j < fixedJoints.Count; j++)
			{
				var beam = ObjectFinder.GetBeamById(fixedJoints[j].SecondaryBeamId);
				if (beam != null)
				{
					MakeFixedJoint(mainBeam.GetComponent<Beam>(), beam);
					fixedJoints.RemoveAt(j);
					// Stepping back keeps the loop on the entry that moved into the removed slot.
					j--;
				}
			}
		}
	}
}
