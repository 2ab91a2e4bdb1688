using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ObjectFinder
{
    /// <summary>
    /// Layer indices, not bit masks; GetObject shifts them into masks.
    /// </summary>
    public static LayerMask BuildingPlaneLayer = LayerMask.NameToLayer("buildingPlane");
    public static LayerMask FogVolumeLayer = LayerMask.NameToLayer("FogVolume");

    /// <summary>
    /// When holding the mouse in the button and there is already a beam nearby and the beam is dragged, this "treshold" applies.
    /// The treshold is measured in world coordinates and defines at which distance the beam automatically "jumps" to the other beam
    /// so that the beams can be connected correctly.
    /// </summary>
    public const float snapThreshold = 0.2f;

    /// <summary>
    /// Get a list of beams that are nearby the given position, along with the average nearest point position of the beams.
    /// Usually the list consists of 2 objects, but there can also be more or less.
    /// </summary>
    /// <param name="position">The position.</param>
    /// <param name="nearestPoint">The average nearest point position.</param>
    /// <returns>The list of nearby beams.</returns>
    public static List<Beam> GetNearestBeams(Vector3 position, ref Vector3 nearestPoint)
    {
        // Searches every Beam in the scene on each call, so the cost grows with the number of
        // beams.
        Beam[] beams = Object.FindObjectsOfType<Beam>();
        List<Beam> nearbyBeams = new List<Beam>();
        Vector3 nearestPointSum = new Vector3();
        foreach (Beam beam in beams)
        {
            if (beam.IsActive)
            {
                Vector3 pos = beam.GetNearestPoint(position);
                float distance = (pos - position).magnitude;
                if (distance < snapThreshold)
                {
                    nearbyBeams.Add(beam);
                    nearestPointSum += pos;
                }
            }
        }

        if (nearbyBeams.Count > 0)
        {
            // nearestPoint is only written when a beam is found; otherwise the caller's value
            // stays as it was.
            nearestPoint = nearestPointSum / nearbyBeams.Count;
        }

        return nearbyBeams;
    }

    /// <summary>
    /// Find the nearest beam to the specified position.
    /// </summary>
    /// <param name="position">The reference position.</param>
    /// <param name="nearestPoint">The nearest point of the beam, relative to the position.</param>
    /// <param name="bodyToJoint">The rigid body of the object which is to be jointed. Can be null, but is strongly recommended! </param>
    /// <returns>The beam.</returns>
    public static Beam GetNearestBeam(Vector3 position, ref Vector3 nearestPoint, Rigidbody bodyToJoint = null)
    {
        return GetNearest<Beam>(position, ref nearestPoint, bodyToJoint);
    }

    /// <summary>
    /// Find the nearest rod to the specified position.
    /// </summary>
    /// <param name="position">The reference position.</param>
    /// <param name="nearestPoint">The nearest point of the rod, relative to the position.</param>
    /// <param name="bodyToJoint">The rigid body of the object which is to be jointed. Can be null, but is strongly recommended! </param>
    /// <returns>The rod.</returns>
    public static Rod GetNearestRod(Vector3 position, ref Vector3 nearestPoint, Rigidbody bodyToJoint = null)
    {
        return GetNearest<Rod>(position, ref nearestPoint, bodyToJoint);
    }

    /// <summary>
    /// Find the nearest grid point of a grid part to the specified position.
    /// </summary>
    /// <param name="position">The reference position.</param>
    /// <param name="nearestPoint">The nearest point of the grid part, relative to the position.</param>
    /// <param name="bodyToJoint">The rigid body of the object which is to be jointed. Can be null, but is strongly recommended! </param>
    /// <returns>The grid part.</returns>
    public static GridPart GetNearestGridPart(Vector3 position, ref Vector3 nearestPoint, Rigidbody bodyToJoint = null)
    {
        return GetNearest<GridPart>(position, ref nearestPoint, bodyToJoint);
    }

    private static T GetNearest<T>(Vector3 position, ref Vector3 nearestPoint, Rigidbody bodyToJoint) where T : GridPart
    {
        var parts = Object.FindObjectsOfType<T>();

        T nearestPart = null;
        float shortestDistance = float.MaxValue;

        foreach (T part in parts)
        {
            if (part.IsActive)
            {
                Vector3 pos = part.GetNearestPoint(position);
                float distance = (pos - position).magnitude;
                // Skips the part whose rigidbody is bodyToJoint, so a part is not snapped to
                // itself; with null, parts without a rigidbody are skipped.
                if (distance < snapThreshold && distance < shortestDistance && part.GetComponent<Rigidbody>() != bodyToJoint)
                {
                    shortestDistance = distance;
                    nearestPart = part;
                    nearestPoint = pos;
                }
            }
        }

        return nearestPart;
    }

    public static GridPart GetGridPartById(string id)
    {
        GridPart[] parts = Object.FindObjectsOfType<GridPart>();
        if (parts != null && parts.Length > 0)
        {
            return FindById<GridPart>(parts, id);
        }
        else
        {
            return null;
        }
    }

    public static CentralUnit GetCentralUnitById(string id)
    {
        CentralUnit[] parts = Object.FindObjectsOfType<CentralUnit>();
        if (parts != null && parts.Length > 0)
        {
            return FindById<CentralUnit>(parts, id);
        }
        else
        {
            return null;
        }
    }

    public static Beam GetBeamById(string id)
    {
        Beam[] parts = Object.FindObjectsOfType<Beam>();
        if (parts != null && parts.Length > 0)
        {
            return FindById<Beam>(parts, id);
        }
        else
        {
            return null;
        }
    }

    public static Rod GetRodById(string id)
    {
        Rod[] parts = Object.FindObjectsOfType<Rod>();
        if (parts != null && parts.Length > 0)
        {
            return FindById<Rod>(parts, id);
        }
        else
        {
            return null;
        }
    }

    private static T FindById<T>(T[] parts, string id) where T : BasePart
    {
        // Stored ids are prefixed with the current rover's id, so a bare saved id only matches
        // parts of this rover.
        return parts.FirstOrDefault((b) => b.Id == (RoverBuilder.RoverId + id));
    }

    public static GameObject GetObject(Vector3 mousePosition)
    {
        Vector3 hitPoint = new Vector3();
        return GetObject(mousePosition, ref hitPoint, null);
    }

    public static GameObject GetObject(Vector3 mousePosition, ref Vector3 hitPoint, LayerMask? layer = null)
    {
        Ray ray = Camera.main.ScreenPointToRay(mousePosition);
        RaycastHit hit;
        if (layer != null)
        {
            // Rays reach 40 world units; with a layer given, only that layer is hit.
            if (Physics.Raycast(ray, out hit, 40.0f, 1 << layer.Value))
            {
                hitPoint = hit.point;
                return hit.collider.gameObject;
            }
        }
        else
        {
            // With no layer, everything except the building plane and fog volume can be hit.
            if (Physics.Raycast(ray, out hit, 40.0f, ~(1 << BuildingPlaneLayer | 1 << FogVolumeLayer)))
            {
                hitPoint = hit.point;
                return hit.collider.gameObject;
            }
        }

        return null;
    }

    public static T GetObject<T>(Vector3 mousePosition, ref Vector3 hitPoint) where T : MonoBehaviour
    {
        LayerMask? layer = null;
        if (typeof(T) == typeof(Beam))
        {
            // Only Beam gets a layer filter; other types are searched on all layers except the
            // building plane and fog volume.
            layer = LayerMask.NameToLayer("beams");
        }

        GameObject obj = GetObject(mousePosition, ref hitPoint, layer);

        if (obj != null)
        {
            var objComponent = obj.GetComponent<T>();
            if (objComponent == null)
            {
                objComponent = obj.GetComponentInParent<T>();
            }
            if (objComponent != null)
            {
                return objComponent;
            }
            else if (obj.transform.parent != null)
            {
                // Falls back to the direct parent, for components that GetComponentInParent did
                // not return.
                return obj.transform.parent.GetComponent<T>();
            }
            else
            {
                return null;
            }
        }
        else
        {
            return null;
        }
    }
}
