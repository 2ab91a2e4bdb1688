/*
 * Passes the mission when the rover ends inside the finish area. Start runs Init, builds a box 100
 * units tall over FinishCollider's x and z footprint, and sets the fog level to -80.
 * OnCheckSuccess narrows success to whether the rover is inside and reports ready at once.
 */
using UnityEngine;

public class Mission1 : BaseMission {

    Bounds FinishBounds;
    public Collider FinishCollider; 

    // Use this for initialization
    void Start () {
        Init();
        FinishBounds = new Bounds(
            FinishCollider.transform.position, 
            new Vector3(FinishCollider.bounds.extents.x * 2, 100, FinishCollider.bounds.extents.z * 2)
        );
        FogLevel(-80f);
	}

    protected override void OnCheckSuccess(int iteration, ref bool success, out bool checkReady, ref int achievements)
    {
        // &= keeps a false that was already set. With no rover, the check fails outright.
        if(GameHandler.Instance.CurrentRover != null) 
            success                         &= FinishBounds.Contains(GameHandler.Instance.CurrentRover.transform.position);
        else 
            success                         = false;

        checkReady                          = true;
    }
}
