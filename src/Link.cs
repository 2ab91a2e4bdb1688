/*
 * Provides a grid part that attaches to central units: TryConnectToObject adds a fixed joint on
 * the unit whose hierarchy contains the object. ToSerializable saves each ConfigurableJoint on the
 * link as a beam or link connection, keyed by the connected part's id.
 */
using System.Collections.Generic;
using UnityEngine;

public class Link : GridPart
{
    void Start()
    {
        Init();
    }

    void Update()
    {
    }

    public override bool TryConnectToObject(GameObject obj)
    {
        var didConnect = false;
        var cu = obj.GetComponentInParent<CentralUnit>();
        if (cu != null)
        {
            // The joint is created on the unit, not on the link, so the unit's serialization
            // records it.
            cu.CreateJoint(gameObject);
            didConnect = true;
        }
        return didConnect;
    }

    public override object ToSerializable()
    {
        List<SerializableLinkJoint> jointList = new List<SerializableLinkJoint>();
        var linkJoints = GetComponents<ConfigurableJoint>();
        foreach (var j in linkJoints)
        {
            // Any connected body without a Beam is saved as a link connection.
            string type = j.connectedBody.GetComponent<Beam>() != null ? SerializableLinkJoint.BeamLinkType : SerializableLinkJoint.LinkLinkType;
            jointList.Add(new SerializableLinkJoint(OwnId, j.connectedBody.GetComponent<GridPart>().OwnId, j.breakForce, type));
        }
        return new SerializableLink(OwnId, StartPos, EndPos, Index, jointList.ToArray());
    }
}
