/*
 * Drives a SpringJoint's length toward a target that two keys raise and lower. Key presses change
 * TargetDist in steps of 0.01 within the bounds set by InitDist. FixedUpdate moves Distance toward
 * TargetDist by 0.01 per physics step, writes it to the spring's min and max distance, wakes the
 * body and plays a sound. Input and motion act only when ConnectedCU matches the current rover's
 * ConnectionUid, and motion also needs IsActive and no BuildingMode. InitDist has to run before
 * use, and HydraulicBuilder calls it once the joint exists.
 */
using System.Linq;
using UnityEngine;

public class Hydraulic : MechanicPart
{
    /// <summary>
    /// Distance the hydraulic's resting length can vary +-of the actual length of the hydraulic.
    /// </summary>
    public const float DistanceVariation = 0.5f;
    public float InitializeLength = 1;

    public const int ExtendAction = 0;
    public const int ShortenAction = 1;

    /// <summary>
    /// Positions in this array match ExtendAction and ShortenAction.
    /// </summary>
    public static KeyCode[] DefaultActions = new KeyCode[] { KeyCode.PageUp, KeyCode.PageDown };

    public int Index;
    private float TargetDist;
    public float Distance;
    private float startDist;
    private float maxDist;
    private float minDist;


    void Start()
    {
        Init();
    }

    void Update()
    {
        if (Joint != null)
        {
            UpdatePositionAndScale();
        }
        // Extending wins when both keys are held.
        if (Input.GetKey(GetActionKey(ExtendAction)))
        {
            IncreaseDistance();
        }
        else if (Input.GetKey(GetActionKey(ShortenAction)))
        {
            DecreaseDistance();
        }
    }

    void FixedUpdate()
    {
        if (IsActive && GameHandler.Instance.CurrentRover != null && ConnectedCU == GameHandler.Instance.CurrentRover.ConnectionUid && !BuildingMode)
        {
            // The 0.01 dead band keeps the value from oscillating; for a target of 1.005 and a
            // distance of 1.0 nothing changes.
            if (Distance < TargetDist - 0.01f)
            {
                Distance += 0.01f;
                (Joint as SpringJoint).minDistance = Distance;
                (Joint as SpringJoint).maxDistance = Distance;
                // Waking the body makes a sleeping rigidbody respond to the new distance.
                Joint.gameObject.GetComponent<Rigidbody>().WakeUp();
                RoverSoundEffects.Instance.PlayHydraulics();
            }
            else if (Distance > TargetDist + 0.01f)
            {
                Distance -= 0.01f;
                (Joint as SpringJoint).minDistance = Distance;
                (Joint as SpringJoint).maxDistance = Distance;
                Joint.gameObject.GetComponent<Rigidbody>().WakeUp();
                RoverSoundEffects.Instance.PlayHydraulics();
            }
        }
    }

    public void InitDist(float dist)
    {
        TargetDist = dist;
        Distance = dist;
        startDist = dist;
        // Example: dist 2 with InitializeLength 1 gives maxDist 2 and minDist 1.
        maxDist = (dist / InitializeLength);
        minDist = maxDist * DistanceVariation;
        // startDist is kept no lower than minDist.
        if (startDist < minDist)
        {
            startDist = minDist;
        }
    }

    public void IncreaseDistance()
    {
        // The bound is checked before the step, so TargetDist can pass maxDist by up to 0.01.
        if (GameHandler.Instance.CurrentRover != null && ConnectedCU == GameHandler.Instance.CurrentRover.ConnectionUid && TargetDist < maxDist)
        {
            TargetDist += 0.01f;
            (Joint as SpringJoint).minDistance = Distance;
            (Joint as SpringJoint).maxDistance = Distance;
        }
    }

    public void DecreaseDistance()
    {
        if (GameHandler.Instance.CurrentRover != null && ConnectedCU == GameHandler.Instance.CurrentRover.ConnectionUid && TargetDist > minDist)
        {
            TargetDist -= 0.01f;
            (Joint as SpringJoint).minDistance = Distance;
            (Joint as SpringJoint).maxDistance = Distance;
        }
    }

    public void OnDestroy()
    {
        // Destroys the joint along with this part.
        if (Joint != null)
        {
            Destroy(Joint);
        }
    }

    public override object ToSerializable()
    {
        return new SerializableHydraulic()
        {
            EndPos = EndPos,
            StartPos = StartPos,
            InitializeLength = InitializeLength,
            Id = OwnId,
            MainBeamId = this.startBeam.OwnId,
            Index = Index,
            Actions = actions.Select(a => (int)a).ToArray(),
        };
    }
}
