/*
 * Mission that passes only if the current rover is inside the finish collider's footprint. The
 * check box is 100 units tall, the result is ready after one pass, and no rover means failure.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TitanMission7 : BaseMission
{
    private Bounds FinishBounds;
    public Collider FinishCollider;

    private void Start()
    {
        Init();

        FinishBounds = new Bounds(FinishCollider.transform.position, new Vector3(FinishCollider.bounds.extents.x * 2, 100, FinishCollider.bounds.extents.z * 2));
    }

    protected override void OnCheckSuccess(int iteration, ref bool success, out bool checkReady, ref int achievements)
    {
        if (GameHandler.Instance.CurrentRover != null)
            success &= FinishBounds.Contains(GameHandler.Instance.CurrentRover.transform.position);
        else success = false;

        checkReady = true;
    }
}
