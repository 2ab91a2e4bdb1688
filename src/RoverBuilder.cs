/*
 * Creates, loads, saves and clears rovers, and hands out the part builders to other code. Start
 * collects the builders from this same GameObject and creates the shared RoversRoot parent. Each
 * load path bumps a static counter and rebuilds RoverId before handing off to StorageModel.
 * CreateNewRover registers the name, spawns a bare central unit and schedules a delayed save.
 * Saving and joint cleanup run as coroutines, so their work happens after the calls return.
 * RemoveRoversNearBy destroys parts inside BuildingBounds and then queues CheckJoints to drop
 * joints left without a connected body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RoverBuilder : MonoBehaviour {

	private SpringBuilder springBuilder;
    private BeamBuilder beamBuilder;
	private RodBuilder rodBuilder;
	private BearingBuilder bearingBuilder;
	private HydraulicBuilder hydraulicBuilder;
	private LinkBuilder linkBuilder;
	private TireBuilder tireBuilder;
	private MotorBuilder motorBuilder;
    private RotorBuilder rotorBuilder;
    private SteeringBuilder steeringBuilder;

    public static GameObject RoversRoot;
    public Bounds BuildingBounds;

    /// <summary>
    /// {0} is filled with _roverNum, so counter 3 yields "3_rover:".
    /// </summary>
    private static string _roverIdFormat = "{0}_rover:";
    private static int _roverNum = 0;

	/// <summary>
	/// Static and shared by every instance; it starts from counter 0 and is rebuilt by each load
	/// method after the counter is incremented.
	/// </summary>
	public static string RoverId = string.Format(_roverIdFormat, _roverNum);

    public HydraulicBuilder HydraulicBuilder {
        get { return hydraulicBuilder; }
    }

    public BeamBuilder BeamBuilder {
		get { return beamBuilder; }
	}

	public BearingBuilder BearingBuilder {
		get { return bearingBuilder; }
	}

	public TireBuilder TireBuilder {
		get { return tireBuilder; }
	}

	public SpringBuilder SpringBuilder {
		get { return springBuilder; }
	}

	public RodBuilder RodBuilder {
		get { return rodBuilder; }
	}

	public MotorBuilder MotorBuilder {
		get { return motorBuilder; }
	}

	public RotorBuilder RotorBuilder {
		get { return rotorBuilder; }
	}

	public SteeringBuilder SteeringBuilder {
		get { return steeringBuilder; }
	}

    public LinkBuilder LinkBuilder {
        get { return linkBuilder; }
    }

    /// <summary>
    /// The builders are fetched with GetComponent, so they must sit on this same GameObject; until
    /// Start runs, the builder properties and RoversRoot are null.
    /// </summary>
    private void Start() {
        // RoversRoot is static, so every rover part instantiated by the builders is parented under
        // the object created here.
        RoversRoot = new GameObject("RoversRoot");
        RoversRoot.tag = "GameController";
        beamBuilder = GetComponent<BeamBuilder>();
        bearingBuilder = GetComponent<BearingBuilder>();
        tireBuilder = GetComponent<TireBuilder>();
        springBuilder = GetComponent<SpringBuilder>();
        hydraulicBuilder = GetComponent<HydraulicBuilder>();
        rodBuilder = GetComponent<RodBuilder>();
        motorBuilder = GetComponent<MotorBuilder>();
        linkBuilder = GetComponent<LinkBuilder>();
        steeringBuilder = GetComponent<SteeringBuilder>();
        rotorBuilder = GetComponent<RotorBuilder>();
    }

    // Update is called once per frame
    void Update () {
		
	}

	/// <summary>
	/// The save goes through the coroutine with a 0.2 second delay, while callback is invoked
	/// immediately, before that save has run.
	/// </summary>
	public void CreateNewRover(string name, Action callback) {
		StorageModel.AddRoverName(UserSession.Instance.Name, name);
		SetCentralUnit();
		SaveAsync(name, 0.2f);
		callback?.Invoke();
	}

	/// <summary>
	/// With null, the central unit is placed at the origin and gets no stored id or joints. With a
	/// serializable, it takes StartPos and Id and re-creates a joint to each referenced beam that
	/// ObjectFinder still finds, skipping ids that return null.
	/// </summary>
	public CentralUnit SetCentralUnit(SerializableCentralUnit serializable = null) {
		GameObject cu = Instantiate(Resources.Load<GameObject>("prefabs/CentralUnit"),
			serializable != null ? serializable.StartPos : Vector3.zero,
			Quaternion.identity,
			RoversRoot.transform);
		// The unit is tied to whatever slot GameHandler has current at creation time.
		cu.GetComponent<CentralUnit>().Slot = GameHandler.Instance.CurrentSlot;
		if(serializable != null) {
			cu.GetComponent<CentralUnit>().SetId(serializable.Id);
		    if (serializable.joints != null) {
                foreach (var joint in serializable.joints) {
                    var beam = ObjectFinder.GetGridPartById(joint.SecondaryBeamId);
                    if(beam != null) {
                        cu.GetComponent<CentralUnit>().CreateJoint(beam.gameObject);
                    }
                }
            }
            
        }
		return cu.GetComponent<CentralUnit>();
	}

    /// <summary>
    /// The counter is incremented before the branch, so a newly created rover also gets a fresh
    /// RoverId; an unknown name falls through to CreateNewRover, which also stores the name.
    /// </summary>
    public void LoadRoverFromStorage(GameHandler game, string roverName, Action callback = null) {
        _roverNum++;
        RoverId = string.Format(_roverIdFormat, _roverNum);

        if (StorageModel.HasRover(UserSession.Instance.Name, roverName)) {
            StorageModel.LoadRover(UserSession.Instance.Name, this, roverName, game, callback);
        } else {
            CreateNewRover(roverName, callback);
        }
    }

    /// <summary>
    /// When the name is not in the user's gallery list, nothing happens and callback is never
    /// invoked; otherwise, parts in the building area are cleared before loading.
    /// </summary>
    public void LoadRoverFromGallery(GameHandler game, string roverName, Action callback = null) {
        if (StorageModel.GetGalleryRoverNames(UserSession.Instance.Name).Contains(roverName)) {
            _roverNum++;
            RoverId = string.Format(_roverIdFormat, _roverNum);
            RemoveRoversNearBy();
            StorageModel.LoadRoverFromGallery(UserSession.Instance.Name, this, roverName, game, callback);
        }
    }

    public void LoadRoverFromString(GameHandler game, string json, Action callback = null) {
        _roverNum++;
        RoverId = string.Format(_roverIdFormat, _roverNum);
        StorageModel.LoadRover(json, this, game, callback);
    }

	public void SaveAsync(string roverName, float delay = 0f, Action<string> callback = null) {
		StartCoroutine(DoSaveAsync(roverName, delay, callback));
	}

	/// <summary>
	/// Reads GameHandler.Instance.CurrentRover only after the delay, so the saved state is the one
	/// at that moment; callback receives the JSON returned by StorageModel.SaveRover.
	/// </summary>
	private IEnumerator DoSaveAsync(string roverName, float delay, Action<string> callback = null) {
		yield return new WaitForSeconds(delay);
		string json = StorageModel.SaveRover(UserSession.Instance.Name, roverName, GameHandler.Instance.CurrentRover);
		callback?.Invoke(json);
	}

	/// <summary>
	/// Parts in whiteList are kept. Called with no arguments, params gives an empty array, so every
	/// active part inside BuildingBounds is removed. OnDeletedByUser runs before Destroy, and
	/// Destroy takes effect later in the frame.
	/// </summary>
	public void RemoveRoversNearBy(params BasePart[] whiteList) {
        var parts = FindObjectsOfType<BasePart>();
        foreach (var part in parts) {
            // Containment tests only the part's transform position, so a part reaching into the
            // bounds with its pivot outside is kept.
            if(BuildingBounds.Contains(part.transform.position) && part.IsActive && (whiteList == null || !whiteList.Contains(part))) {
                part.OnDeletedByUser();
                Destroy(part.gameObject);
            }
        }
        CheckJoints();
    }

    public void CheckJoints(float delay = 0f, Action callback = null) {
        StartCoroutine(DoCheckJoints(delay, callback));
    }

    /// <summary>
    /// Waits for the next physics step and the end of that frame so earlier Destroy calls have
    /// taken effect, then waits the extra delay. Only joints whose connectedBody compares equal to
    /// null are removed, which under Unity's equality includes bodies already destroyed.
    /// </summary>
    private IEnumerator DoCheckJoints(float delay = 0f, Action callback = null) {
        yield return new WaitForFixedUpdate();
        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(delay);
        var joints = FindObjectsOfType<Joint>();
        foreach(var joint in joints) {
            if(joint.connectedBody == null) {
                Destroy(joint);
            }
        }
        callback?.Invoke();
    }
}
