using UnityEngine;

/// <summary>
/// A part joining startBeam to endBeam through Joint, with a Model stretched along local Z.
/// </summary>
public abstract class MechanicPart : BasePart
{
    public Beam startBeam;
    public Beam endBeam;

    /// <summary>
    /// The world position of the start point.
    /// </summary>
    public Vector3 StartPos;

    /// <summary>
    /// The world position of the end point.
    /// </summary>
    public Vector3 EndPos;

    /// <summary>
    /// The game object that represents the part graphically.
    /// </summary>
    public GameObject Model;

    /// <summary>
    /// The joint connecting the two beams.
    /// </summary>
    public Joint Joint;

    /// <summary>
    /// Update position and scale so that the mechanic fits between the two beams it is connected to.
    /// </summary>
    protected void UpdatePositionAndScale()
    {
        // Calculate the anchors' world positions.
        Vector3 beamAnchorPosWorld = startBeam.transform.localToWorldMatrix.MultiplyPoint(Joint.anchor);
        // Anchors are taken from the joint in each beam's local space, so the part keeps following
        // the beams as they move.
        Vector3 linkAnchorPosWorld = endBeam.transform.localToWorldMatrix.MultiplyPoint(Joint.connectedAnchor);

        // Place this part between the two anchors and make it look at the link anchor pos.
        transform.position = (beamAnchorPosWorld + linkAnchorPosWorld) / 2;
        // LookAt points the local Z axis at the second anchor, which is the axis SetScale
        // stretches.
        transform.LookAt(linkAnchorPosWorld);

        // Scale the part to match the distance between the two anchors.
        SetScale((linkAnchorPosWorld - beamAnchorPosWorld).magnitude);
    }

    /// <summary>
    /// Change the part's scale (along the Z axis).
    /// </summary>
    /// <param name="scale">The scale. Is the length of the part.</param>
    /// <param name="building">Is the part currently being built? This parameter is needed by some classes.</param>
    public void SetScale(float scale, bool building = false)
    {
        // Change the affected scale of the model.
        Model.transform.localScale = new Vector3(Model.transform.localScale.x, Model.transform.localScale.y, scale);
        // Subclasses use this hook to react to the new length, for example while building.
        OnSetScale(scale, building);
    }

    /// <summary>
    /// Make the part visible or invisible.
    /// </summary>
    public void SetVisible(bool visible)
    {
        // Includes inactive-state children only as far as GetComponentsInChildren returns them,
        // which by default is active objects only.
        var renderers = GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers)
        {
            renderer.enabled = visible;
        }
    }

    protected virtual void OnSetScale(float scale, bool building)
    {
    }
}
