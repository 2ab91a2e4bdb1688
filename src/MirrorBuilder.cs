/*
 * Makes a mirrored copy of each part the player drags, reflecting positions through a plane at the
 * world origin by negating one coordinate. It looks up the part builders on its own GameObject and
 * reuses their create, move and finalize methods on its own temporary object. StartBuilding,
 * HoldBuilding and FinishBuilding must be called in that order for one drag, since tempPart and
 * startPos carry the copy between them. Grid parts and mechanics take separate branches, and
 * mechanics also need a beam near the mirrored points. Finishing is deferred by a coroutine, and a
 * copy that cannot be finalized is destroyed.
 */
using UnityEngine;
using System.Collections;

public class MirrorBuilder : MonoBehaviour
{
	public enum MirrorTypes
	{
		None,
		X,
		Y,
		Z
	}

	private BeamBuilder beamBuilder;
	public BeamBuilder BeamBuilder { get { return beamBuilder; } }
	private LinkBuilder linkBuilder;
	public LinkBuilder LinkBuilder { get { return linkBuilder; } }
	private RodBuilder rodBuilder;
	public RodBuilder RodBuilder { get { return rodBuilder; } }
	private HydraulicBuilder hydraulicBuilder;
	public HydraulicBuilder HydraulicBuilder { get { return hydraulicBuilder; } }
	private SpringBuilder springBuilder;
	public SpringBuilder SpringBuilder { get { return springBuilder; } }
	/// <summary>
	/// The mirrored copy under construction; it is null when no mirror drag is active.
	/// </summary>
	private GameObject tempPart;
	/// <summary>
	/// The mirrored start point of the current drag, not the cursor's own start point.
	/// </summary>
	private Vector3 startPos;
	public BuilderHandler.BuilderType BuildType;
	public MirrorTypes MirrorType;
    /// <summary>
    /// When false, the start, hold and finish calls do nothing.
    /// </summary>
    public bool IsInUse = true;

    private void Start()
    {
        // Any builder missing from this GameObject stays null; GetBuilder then returns null for
        // its type, so that type is never mirrored.
        beamBuilder = GetComponent<BeamBuilder>();
        linkBuilder = GetComponent<LinkBuilder>();
        rodBuilder = GetComponent<RodBuilder>();
        hydraulicBuilder = GetComponent<HydraulicBuilder>();
        springBuilder = GetComponent<SpringBuilder>();
    }

    public void StartBuilding(Vector3 worldPos)
    {
        var builder = GetBuilder(BuildType);
        if (IsInUse && MirrorType != MirrorTypes.None && builder != null)
        {
            var mirroredStartPos = GetMirroredPosition(worldPos);
            startPos = mirroredStartPos;

            if (builder is BaseGridBuilder)
            {
                // Grid parts use the beam builder's CurrentIndex, whichever grid builder is
                // active.
                tempPart = (builder as BaseGridBuilder).CreatePart(mirroredStartPos, beamBuilder.CurrentIndex);
            }
			else if (builder is MechanicBuilder)
			{
				Vector3 nearestPos = startPos;
				Beam nearestBeam = ObjectFinder.GetNearestBeam(startPos, ref nearestPos);
				// The 0.125 limit is stricter than ObjectFinder.snapThreshold (0.2): a beam 0.15
				// away is found but rejected, and no copy is made.
				if ((nearestPos - startPos).magnitude < 0.125f && nearestBeam != null)
				{
					tempPart = (builder as MechanicBuilder).CreateMechanic(nearestBeam.GetNearestGridPoint(nearestPos), nearestBeam).gameObject;
				}
			}

			if (tempPart != null)
			{
				// Only the first renderer found is hidden, until the drag moves.
				tempPart.GetComponentInChildren<Renderer>().enabled = false;
			}
        }
    }

    public void HoldBuilding(Vector3 worldPos)
    {
        var builder = GetBuilder(BuildType);
        if (IsInUse && tempPart != null && builder != null)
        {
            var mirroredEndPos = GetMirroredPosition(worldPos);

            // Any nonzero distance shows the copy; unlike MechanicBuilder, there is no 0.1 margin
            // here.
            if ((startPos - mirroredEndPos).magnitude > 0)
            {
                tempPart.GetComponentInChildren<Renderer>().enabled = true;
            }

            if (builder is BaseGridBuilder)
            {
                (builder as BaseGridBuilder).MovePart(startPos, mirroredEndPos, tempPart);
            }
            else if (builder is MechanicBuilder)
            {
                (builder as MechanicBuilder).MovePart(tempPart.GetComponent<MechanicPart>(), mirroredEndPos);
            }
        }
    }

    public void FinishBuilding(Vector3 worldPos)
    {
		var builder = GetBuilder(BuildType);
		Debug.Log("mirror building finishing");
		if (IsInUse && tempPart != null && builder != null)
        {
			// If any coordinate is NaN, the copy is destroyed at once instead of being finalized.
			if (!float.IsNaN(worldPos.x) && !float.IsNaN(worldPos.y) && !float.IsNaN(worldPos.z))
			{
				StartCoroutine(DoFinishBuilding(worldPos, builder));
			}
			else
			{
				Destroy(tempPart);
			}
        }
    }

    private IBuilder GetBuilder(BuilderHandler.BuilderType type)
    {
        // Any type other than these five returns null, so StartBuilding creates nothing for it.
        switch (type)
        {
            case BuilderHandler.BuilderType.Beam:
                return beamBuilder;
            case BuilderHandler.BuilderType.Link:
                return linkBuilder;
            case BuilderHandler.BuilderType.Rod:
				return rodBuilder;
			case BuilderHandler.BuilderType.Hydraulic:
				return hydraulicBuilder;
			case BuilderHandler.BuilderType.Spring:
				return springBuilder;
            default:
                return null;
        }
    }

    private IEnumerator DoFinishBuilding(Vector3 worldPos, IBuilder builder)
    {
		// Finalizing waits until the frame has rendered and a physics step has passed.
		yield return new WaitForEndOfFrame();
		yield return new WaitForFixedUpdate();
        if (tempPart != null)
        {
			var mirroredPos = GetMirroredPosition(worldPos);

            if (builder is BaseGridBuilder)
            {
                (builder as BaseGridBuilder).FinalizePartObj(tempPart, startPos, mirroredPos);

                // A grid part that cannot connect to other grid parts is destroyed.
                bool partConnectedSuccessfully = (builder as BaseGridBuilder).ConnectPartToOtherGridParts(tempPart.GetComponent<GridPart>());

                if (!partConnectedSuccessfully)
                {
                    Destroy(tempPart);
                }
            }
			else if (builder is MechanicBuilder)
			{
				Vector3 nearestPos = mirroredPos;
				Beam nearestBeam = ObjectFinder.GetNearestBeam(mirroredPos, ref nearestPos);
				// The same 0.125 limit as the start: with no beam near the mirrored end, the copy
				// is removed.
				if (nearestBeam != null && (nearestPos - mirroredPos).magnitude < 0.125f)
				{
					(builder as MechanicBuilder).FinalizeMechanicObj(tempPart.GetComponent<MechanicPart>(), nearestBeam, nearestPos);

					bool jointCreatedSuccessfully = (builder as MechanicBuilder).MakeJoint(tempPart.GetComponent<MechanicPart>());

					// The builder's Error only destroys its own tempPart, so the copy is destroyed here.
					if (!jointCreatedSuccessfully)
					{
						Destroy(tempPart);
					}
				}
				else
				{
					Destroy(tempPart);
				}
			}
        }

        // Cleared in every case, so the next StartBuilding begins fresh.
        tempPart = null;
    }

    /// <summary>
    /// Negates only the axis chosen by MirrorType; e.g. with X, (2, 1, 3) becomes (-2, 1, 3), and
    /// with None the position is unchanged.
    /// </summary>
    private Vector3 GetMirroredPosition(Vector3 worldPos)
    {
        var pos = worldPos;
        if (MirrorType == MirrorTypes.X)
        {
            pos.x *= -1;
        }
        if (MirrorType == MirrorTypes.Y)
        {
            pos.y *= -1;
        }
        if (MirrorType == MirrorTypes.Z)
        {
            pos.z *= -1;
        }
        return pos;
    }
}
