/*
 * Passes the mission when the rover ends inside the finish area. Start runs the shared Init, then
 * builds a box centred on FinishCollider with its x and z footprint and a height of 100.
 * OnCheckSuccess narrows success to whether the rover is inside and reports the check as ready at
 * once.
 */
using UnityEngine;

public class Mission2 : BaseMission {

    Bounds FinishBounds;
    public Collider FinishCollider; 

    // Use this for initialization
    void Start () {
        Init();
        FinishBounds = new Bounds(
            FinishCollider.transform.position, 
            new Vector3(FinishCollider.bounds.extents.x * 2, 100, FinishCollider.bounds.extents.z * 2)
        );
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
