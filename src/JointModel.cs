/*
 * Removes a joint's visual once its joint is gone, first asking the owning rover's central unit to
 * reconnect, so parts cut off stop matching its ConnectionUid.
 */
using UnityEngine;

public class JointModel : MonoBehaviour
{
    public Joint Joint;
    // Update is called once per frame
    void Update()
    {
        if (Joint == null)
        {
            var part = gameObject.GetComponentInParent<BasePart>();
            if (part != null)
            {
                var cu = GameHandler.Instance.GetRoverByConnectionId(part.ConnectedCU);
                if (cu != null)
                {
                    cu.ConnectParts();
                }
            }
            Destroy(gameObject);
        }
    }
}
