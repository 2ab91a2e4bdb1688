/*
 * Represents a rover's core part, which discovers every part reachable from it through physics
 * joints, mechanic parts and bearings. ConnectParts calls FindConnections, which collects all
 * joints, mechanic parts and bearings under RoverBuilder.RoversRoot once and passes them to the
 * recursive DoFindConnections. Each part found is stamped with a fresh ConnectionUid so other code
 * can tell which unit it belongs to. Remove uses the same traversal to destroy the whole connected
 * structure, and ToSerializable records the unit's fixed joints by part ids.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

public class CentralUnit : BasePart
{
    public int Slot;
    public bool Broken;
    public string ConnectionUid;

    private void Start()
    {
        Init();
        Broken = false;
    }

    private void Update()
    {
        // Falling below y = -30 marks the unit broken; only Start sets it back to false.
        if (transform.position.y < -30)
        {
            Broken = true;
        }
    }

    public void ConnectParts(Action<List<BasePart>> callback = null)
    {
        var sw = new Stopwatch();
        sw.Start();
        // Every call makes a new GUID, so a part stamped earlier but not reached this time no
        // longer matches this unit.
        ConnectionUid = Guid.NewGuid().ToString();

        var connected = FindConnections();
        foreach (var part in connected)
            part.ConnectedCU = ConnectionUid;


        sw.Stop();
        UnityEngine.Debug.Log("connected CU. Elapsed: " + sw.ElapsedMilliseconds);

        callback?.Invoke(connected);
    }

    public List<BasePart> FindConnections()
    {
        List<BasePart> connections = new List<BasePart>();
        // The components are collected once, including inactive ones, so the recursion filters
        // in-memory arrays instead of searching the scene at every step.
        DoFindConnections(gameObject, connections, 
            RoverBuilder.RoversRoot.GetComponentsInChildren<Joint>(true), 
            RoverBuilder.RoversRoot.GetComponentsInChildren<MechanicPart>(true), 
            RoverBuilder.RoversRoot.GetComponentsInChildren<Bearing>(true));
        return connections;
    }

    void DoFindConnections(GameObject obj, List<BasePart> connections, Joint[] allJoints, MechanicPart[] allMechanicParts, Bearing[] allBearings)
    {
        // A joint counts if it sits on obj or names obj as its connectedBody, so connections are
        // followed in both directions.
        var joints = allJoints.Where(j => j.gameObject == obj || (j.connectedBody != null && j.connectedBody.gameObject == obj));

        var localConnections = new List<BasePart>();
        foreach (var j in joints)
        {
            var part = j.GetComponent<BasePart>();

            BasePart connectedPart = null;
            if (j.connectedBody != null)
                connectedPart = j.connectedBody.GetComponent<BasePart>();

            // Checking both the overall list and this call's list adds each part once, even when
            // several joints reach it.
            if (part != null && !connections.Contains(part) && !localConnections.Contains(part))
            {
                localConnections.Add(part);
            }
            if (connectedPart != null && !connections.Contains(connectedPart) && !localConnections.Contains(connectedPart))
            {
                localConnections.Add(connectedPart);
            }

            // Only the first mechanic part whose Joint is this joint is taken.
            var mechanic = allMechanicParts.FirstOrDefault(m => m.Joint == j);
            if (mechanic != null && !connections.Contains(mechanic) && !localConnections.Contains(mechanic))
            {
                localConnections.Add(mechanic);
            }

            // Bearings are matched by their MainBeam sharing the joint's GameObject.
            var bearings = allBearings.Where(m => m.MainBeam.gameObject == j.gameObject);
            foreach (var b in bearings)
            {
                if (b != null && !connections.Contains(b) && !localConnections.Contains(b))
                {
                    localConnections.Add(b);
                }
            }
        }
        // New parts are appended before recursing, so deeper calls treat them as visited; this is
        // what ends the recursion on cyclic structures.
        connections.AddRange(localConnections);
        foreach (var part in localConnections)
        {
            // Skipping obj stops the call from re-entering the object it is currently searching.
            if (part.gameObject != obj)
            {
                DoFindConnections(part.gameObject, connections, allJoints, allMechanicParts, allBearings);
            }
        }
    }

    public override object ToSerializable()
    {
        // Each FixedJoint on this object becomes a record of this id, the connected part's OwnId
        // and the joint's break limits.
        var joints = gameObject.GetComponents<FixedJoint>();
        return new SerializableCentralUnit()
        {
            StartPos = InitPos,
            Id = OwnId,
            joints = joints.Select(j => new SerializableFixedJoint(OwnId, j.connectedBody.GetComponent<BasePart>().OwnId, j.breakForce, j.breakTorque)).ToArray(),
        };
    }

    public void CreateJoint(GameObject connection)
    {
        FixedJoint joint = gameObject.AddComponent<FixedJoint>();
        // Joints made here break at a force of 6000 or a torque of 4000.
        joint.breakForce = 6000;
        joint.breakTorque = 4000;
        joint.connectedBody = connection.GetComponent<Rigidbody>();
    }

    public void Remove()
    {
        // The connected parts are found before anything is destroyed, so the whole structure goes
        // along with the unit.
        var parts = FindConnections();
        foreach (var part in parts)
        {
            Destroy(part.gameObject);
        }
        Destroy(gameObject);
    }
}
