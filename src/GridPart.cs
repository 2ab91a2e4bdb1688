/*
 * Serves as the base for beam-like parts defined by a start point and an end point. The geometry
 * helpers rebuild the part's current endpoints from its transform and its stored length, so they
 * follow the part after physics moves it. GetNearestPoint projects onto that segment, and
 * GetNearestGridPoint moves the result toward grid positions. CrossPoint intersects the stored
 * lines of two parts, and subclasses override TryConnectToObject to attach themselves.
 */
using UnityEngine;

public abstract class GridPart : BasePart
{
    /// <summary>
    /// The minimum physical mass of a part to avoid awkward joint strengths
    /// </summary>
    public const float MinMass = 0.3f;
    public Vector3 StartPos;
    public Vector3 EndPos;

    public GameObject PartObj;
    public int Index;

    public override void Init()
    {
        base.Init();
    }

    void Update()
    {
    }

    public Vector3 GetBoundingBox()
    {
        // Collider size times local scale gives the box in the parent's space.
        return Vector3.Scale(PartObj.GetComponent<BoxCollider>().size, PartObj.transform.localScale);
    }

    public void CalculateDynamicPositions(out Vector3 start, out Vector3 end)
    {
        float length = (EndPos - StartPos).magnitude;
        // Multiplying a Vector3 by the matrix treats it as a direction with w = 0, so only
        // rotation and scale apply and the position is added below; for a length of 2, the ends
        // sit at -1 and +1 on local z.
        start = transform.localToWorldMatrix * new Vector3(0, 0, -length / 2);
        end = transform.localToWorldMatrix * new Vector3(0, 0, length / 2);

        start = start + transform.position;
        end = end + transform.position;
    }

    public Vector3 GetNearestPoint(Vector3 position)
    {
        Vector3 start, end;
        CalculateDynamicPositions(out start, out end);

        var point = position - start;
        var lineDir = (end - start);
        var length = lineDir.magnitude;
        lineDir = lineDir / length;
        var magnitude = Vector3.Dot(point, lineDir);
        // The clamp maps points beyond either end to that endpoint.
        magnitude = Mathf.Clamp(magnitude, 0, length);
        return start + magnitude * lineDir;
    }

    public Vector3 GetNearestGridPoint(Vector3 position)
    {
        var nearest = GetNearestPoint(position);
        float dist = float.MaxValue;
        // Up to five passes, stopping once within 0.01 of a grid point; each pass moves only along
        // the stored beam direction, so the point stays on the beam's line.
        for (int i = 0; i < 5 && dist > 0.01f; i++)
        {
            var gridPos = Grid.GetGridPositionFromWorld(nearest);
            var toGrid = gridPos - nearest;
            dist = toGrid.magnitude;
            var beamDir = (EndPos - StartPos).normalized;
            var dotP = Vector3.Dot(beamDir, toGrid);
            // A tiny minimum step keeps the point moving when the offset to the grid is nearly
            // perpendicular to the beam.
            if (Mathf.Abs(dotP) < 0.001f)
                dotP = 0.001f;
            nearest = nearest + beamDir * dotP;
        }
        return nearest;
    }

    public static Vector3 CrossPoint(GridPart a, GridPart b)
    {
        var lineADir = (a.EndPos - a.StartPos).normalized;
        var lineBDir = (b.EndPos - b.StartPos).normalized;

        Vector3 pointA;
        // When the lines do not intersect, the result is whichever end of a lies closer to the
        // average of all four endpoints.
        if (!Utils.LineLineIntersection(out pointA, a.StartPos, lineADir, b.StartPos, lineBDir))
        {
            var origin = (a.StartPos + a.EndPos + b.StartPos + b.EndPos) / 4;
            var startDist = (a.StartPos - origin).magnitude;
            var endDist = (a.EndPos - origin).magnitude;
            return startDist < endDist ? a.StartPos : a.EndPos;
        }
        else
        {
            return pointA;
        }
    }

    public void SetPartScale(float scale)
    {
        // Only the z scale changes, matching the local-z length axis used above.
        PartObj.transform.localScale = new Vector3(PartObj.transform.localScale.x, PartObj.transform.localScale.y, scale);
    }

    public virtual bool TryConnectToObject(GameObject obj)
    {
        return false;
    }
}
