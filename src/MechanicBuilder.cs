/*
 * Builds a mechanic part by dragging the mouse between two beams. OnStart spawns a hidden part
 * with its collider off, snapped to a grid point of the beam under the cursor. OnHold stretches
 * the part towards the cursor, and OnEnd finalizes it against the beam under the cursor and asks
 * the subclass to joint it. These calls must come in that order, because they share tempPart,
 * which OnStart sets and OnEnd clears. Subclasses supply the concrete part through CreateMechanic
 * and the physics link through MakeJoint. FromSerializable repeats the finalize-and-joint steps
 * for saved parts without any mouse input.
 */
using UnityEngine;

public abstract class MechanicBuilder : MonoBehaviour, IBuilder
{
    /// <summary>
    /// The temporary part that is being created while dragging the mouse.
    /// </summary>
    protected MechanicPart tempPart;

    /// <summary>
    /// Subclasses connect the finalized part to its beams and report success; a false result makes
    /// OnEnd call Error and makes FromSerializable destroy the part.
    /// </summary>
    public abstract bool MakeJoint(MechanicPart part);

    /// <summary>
    /// Instantiate a mechanic and return it.
    /// </summary>
    /// <returns>The mechanic (without a joint).</returns>
    public abstract MechanicPart CreateMechanic(Vector3 position, Beam beam);

    protected void Init()
    {
    }

    public Vector3? OnStart(Vector3 position)
    {
        Vector3 worldPos = new Vector3();
        // Raycasts against the beams layer only; worldPos receives the raw hit point, which is
        // what gets returned, while the part itself starts from the snapped grid point.
        Beam beam = ObjectFinder.GetObject<Beam>(position, ref worldPos);
        if (beam != null)
        {
            Vector3 closestGridPoint = beam.GetNearestGridPoint(worldPos);
            tempPart = CreateMechanic(closestGridPoint, beam);
            // The collider stays off and the renderers stay hidden while the part has no length;
            // OnHold shows the part again, and FinalizeMechanicObj turns the collider back on.
            tempPart.GetComponentInChildren<Collider>().enabled = false;
            tempPart.SetVisible(false);
            return worldPos;
        }
        else
        {
            return null;
        }
    }

    public Vector3? OnHold(Vector3 position)
    {
        if (tempPart != null)
        {
            Vector3 end;
            Vector3 worldPos = new Vector3();
            Beam beam = ObjectFinder.GetObject<Beam>(position, ref worldPos);
            if (beam != null)
            {
                end = beam.GetNearestGridPoint(worldPos);
            }
            else
            {
                // With no beam under the cursor, the cursor is projected to a depth equal to the
                // camera-to-start distance, so the part can still be dragged freely in space.
                float distance = (Camera.main.transform.position - tempPart.StartPos).magnitude;
                end = Camera.main.ScreenToWorldPoint(new Vector3(position.x, position.y, distance));
            }

            // The part stays hidden until the end is more than 0.1 units from the start.
            if ((end - tempPart.StartPos).magnitude > 0.1f)
            {
                tempPart.SetVisible(true);
            }

            MovePart(tempPart, end);
            return end;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Move the part from the initial point to the end point, scaling the part up accordingly.
    /// </summary>
    /// <param name="part">The part.</param>
    /// <param name="end">The end point.</param>
    public void MovePart(MechanicPart part, Vector3 end)
    {
        // The length goes into the model's Z scale, and the part sits at the midpoint facing the
        // end; e.g. start (0,0,0) and end (0,0,2) give scale 2 at (0,0,1).
        part.SetScale((part.StartPos - end).magnitude, true);
        part.transform.position = (part.StartPos + end) / 2;
        part.transform.LookAt(end);
    }

    public Vector3? OnEnd(Vector3 position)
    {
        if (tempPart != null)
        {
            Vector3 worldPos = new Vector3();
            Beam beam = ObjectFinder.GetObject<Beam>(position, ref worldPos);
            bool jointCreatedSuccessfully = false;
            if (beam != null)
            {
                FinalizeMechanicObj(tempPart, beam, worldPos);
                jointCreatedSuccessfully = MakeJoint(tempPart);
                tempPart = null;
            }
            // Reached when nothing on the beams layer was hit or when MakeJoint returned false;
            // the hit position is returned only on success.
            if (!jointCreatedSuccessfully)
            {
                Error();
            }
            return jointCreatedSuccessfully ? (Vector3?)worldPos : null;
        }
        else
        {
            tempPart = null;
            return null;
        }
    }

    public void FinalizeMechanicObj(MechanicPart part, Beam secondaryBeam, Vector3 worldPos)
    {
        // The end snaps to the beam's nearest grid point, and the scale is set again to the exact
        // start-to-grid-point length, because the length set while dragging may have been measured
        // to a free cursor point.
        Vector3 closestGridPoint = secondaryBeam.GetNearestGridPoint(worldPos);
        part.EndPos = closestGridPoint;
        part.endBeam = secondaryBeam;

        part.GetComponentInChildren<Collider>().enabled = true;
        part.SetVisible(true);
        part.Init();

        part.SetScale((part.StartPos - closestGridPoint).magnitude, true);
    }

    public virtual void Error()
    {
        // Does nothing when no drag is in progress; subclasses can override this method to add
        // their own handling.
        if (tempPart != null)
        {
            tempPart.GetComponentInChildren<Collider>().enabled = false;
            Destroy(tempPart.gameObject);
            tempPart = null;
        }
    }

    public virtual MechanicPart FromSerializable(SerializableMechanicPart serializable)
    {
        // The saved id is resolved through ObjectFinder, which prefixes it with
        // RoverBuilder.RoverId; if the main beam is missing, null is returned and nothing is
        // created.
        Beam mainBeam = ObjectFinder.GetBeamById(serializable.MainBeamId);
        if (mainBeam != null)
        {
            var mechanic = CreateMechanic(serializable.StartPos, mainBeam);
            mechanic.SetId(serializable.Id);

            Vector3 worldPos = new Vector3();
            // Only checks that some beam lies within ObjectFinder.snapThreshold of the saved end;
            // the part is finalized against that beam using the saved end point.
            Beam beam = ObjectFinder.GetNearestBeam(serializable.EndPos, ref worldPos);

            bool jointCreatedSuccessfully = false;
            if (beam != null)
            {
                FinalizeMechanicObj(mechanic, beam, serializable.EndPos);
                jointCreatedSuccessfully = MakeJoint(mechanic);
            }

            if (jointCreatedSuccessfully)
            {
                return mechanic;
            }
            else
            {
                // A part that could not be jointed is destroyed, so no unconnected mechanic stays
                // in the scene.
                Destroy(mechanic.gameObject);
            }
        }

        return null;
    }
}
