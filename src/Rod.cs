/*
 * Lets a rod attach itself to a nearby rotor and turns it into a save record. The rotor is found
 * among the touched object's parents and rechecked with RotorBuilder.IsValidPos, and the rod is
 * fixed to it only if it is among that check's hits.
 */
using System.Linq;
using UnityEngine;

public class Rod : GridPart
{
    private void Start()
    {
        Init();
    }

    private void Update()
    {
    }

    public override bool TryConnectToObject(GameObject obj)
    {
        var connected = false;
        var rotor = obj.GetComponentInParent<Rotor>();
        if (rotor != null && RotorBuilder.IsValidPos(rotor.gameObject, out var hits))
        {
            if (hits.Contains(this))
            {
                RotorBuilder.CreateFixedJoint(rotor, this);
                connected = true;
            }
        }

        return connected;
    }

    public override object ToSerializable()
    {
        // Joints are saved by the OwnId of their connected body's Beam, so every connected body
        // must carry a Beam.
        var hingeJoints = GetComponents<HingeJoint>().Select(
            j => new SerializableHingeJoint(Id, j.connectedBody.GetComponent<Beam>().OwnId, j.breakForce)).ToList();
        var fixedJoints = GetComponents<FixedJoint>().Select(
            j => new SerializableFixedJoint(Id, j.connectedBody.GetComponent<Beam>().OwnId, j.breakForce,
                j.breakTorque)).ToList();
        return new SerializableRod(OwnId, StartPos, EndPos, Index, hingeJoints, fixedJoints);
    }
}
