/*
 * Builds links in two stages. CreatePart spawns a kinematic prefab with its collider off at a
 * start point. FinalizePartObj stretches it between the endpoints, turns collision and rendering
 * back on, sets the mass and initialises it. FromSerializable reuses both stages, then restores
 * the saved joints in a coroutine, retrying until the parts they reference are found.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LinkBuilder : BaseGridBuilder
{
    public override GameObject CreatePart(Vector3 start, int index)
    {
        var part = Instantiate(Prefabs[index], RoverBuilder.RoversRoot.transform);
        // The disabled collider and kinematic body keep the unfinished link from colliding or
        // moving until it is finalised.
        part.GetComponentInChildren<Collider>().enabled = false;
        part.GetComponent<Rigidbody>().isKinematic = true;
        part.transform.position = start;
        part.GetComponent<Link>().Index = index;
        return part;
    }

    public override void FinalizePartObj(GameObject partObj, Vector3 startPosition, Vector3 endPosition)
    {

        SetScale((startPosition - endPosition).magnitude, partObj);
        // Centring on the midpoint and looking at the end aligns local z with the segment,
        // matching GridPart's length axis.
        partObj.transform.position = (startPosition + endPosition) / 2;
        partObj.transform.LookAt(endPosition);

        partObj.GetComponentInChildren<Collider>().enabled = true;
        partObj.GetComponentInChildren<Renderer>().enabled = true;

        var link = partObj.GetComponent<Link>();
        link.StartPos = startPosition;
        link.EndPos = endPosition;

        var massMultiplier = 0.05f; //do not use higher link mass than 0.05
        // Example: length 4 gives 0.2, raised to MinMass 0.3; length 10 gives 0.5.
        partObj.GetComponent<Rigidbody>().mass = Mathf.Max(Link.MinMass, (startPosition - endPosition).magnitude * massMultiplier);
        link.Init();
    }

    public GameObject FromSerializable(SerializableLink serializable)
    {
        var link = CreatePart(serializable.StartPos, serializable.Index);
        link.GetComponent<Link>().SetId(serializable.Id);
        FinalizePartObj(link, serializable.StartPos, serializable.EndPos);

        StartCoroutine(GenerateJointsFromSerializable(link, serializable));

        return link;
    }

    IEnumerator GenerateJointsFromSerializable(GameObject mainLink, SerializableLink serializable)
    {
        var linkJoints = new List<SerializableLinkJoint>(serializable.LinkJoints);
        // Tries once per frame for up to 10 frames; joints whose parts are still not found after
        // that are not created.
        for (int attempt = 0; attempt < 10; attempt++)
        {
            yield return null;

            if (linkJoints.Count == 0)
                break;

            for (int i = 0; i < linkJoints.Count; i++)
            {
                var part = ObjectFinder.GetGridPartById(linkJoints[i].SecondaryPartId);
                if (part != null)
                {
                    // The joint kind follows the found part's class, and a found part is dropped
                    // from the pending list either way.
                    if (part is Beam)
                    {
                        MakeLinkJoint(mainLink.GetComponent<Link>(), (Beam)part);
                    }
                    else if (part is Link)
                    {
                        MakeLinkJoint(mainLink.GetComponent<Link>(), (Link)part);
                    }
                    // Decrementing i after RemoveAt keeps the loop from skipping the next entry.
                    linkJoints.RemoveAt(i);
                    i--;
                }
            }

        }
    }
}
