/*
 * Snaps positions to a 0.25-unit grid, either directly from world coordinates or from a mouse ray
 * that hits the buildingPlane layer within 20 units. Get45GridPosition also keeps the snapped
 * target on a straight or diagonal line from a start point.
 */
using UnityEngine;

public static class Grid {

    public const float GridStep = 0.25f;

    /// <summary>
    /// NameToLayer gives a layer index, which is shifted into a bit mask when the raycasts use it.
    /// </summary>
    private static LayerMask buildingPlaneLayer = LayerMask.NameToLayer("buildingPlane");

    public static Vector3 GetGridPositionFromWorld(Vector3 worldPos)
    {
        float roundStep = GridStep;

        // Example: x = 0.37 gives 0.37 / 0.25 = 1.48, which rounds to 1, so x becomes 0.25.
        var x = Mathf.Round(worldPos.x / roundStep) * roundStep;
        var y = Mathf.Round(worldPos.y / roundStep) * roundStep;
        var z = Mathf.Round(worldPos.z / roundStep) * roundStep;

        return new Vector3(x, y, z);
    }

    public static Vector3? GetGridPosition(Vector3 mousePos)
    {
        var ray = Camera.main.ScreenPointToRay(mousePos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 20, 1 << buildingPlaneLayer))
        {
            float roundStep = GridStep;

            var x = Mathf.Round(hit.point.x / roundStep) * roundStep;
            var y = Mathf.Round(hit.point.y / roundStep) * roundStep;
            var z = Mathf.Round(hit.point.z / roundStep) * roundStep;

            return new Vector3(x, y, z);
        }
        // Returns null when the ray misses the plane within 20 units.
        return null;
    }

    public static Vector3? Get45GridPosition(Vector3 startWorldPos, Vector3 mousePos)
    {
        var ray = Camera.main.ScreenPointToRay(mousePos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 20, 1 << buildingPlaneLayer))
        {
            float roundStep = GridStep;

            var x = Mathf.Round(hit.point.x / roundStep) * roundStep;
            var y = Mathf.Round(hit.point.y / roundStep) * roundStep;
            var z = Mathf.Round(hit.point.z / roundStep) * roundStep;

            var targetPos = new Vector3(x, y, z);

            var targetDir = (targetPos - startWorldPos).normalized;
            // Rounding each part of the unit direction picks an axis or diagonal direction; for
            // example (0.8, 0, 0.6) becomes (1, 0, 1).
            targetDir.x = Mathf.Round(targetDir.x);
            targetDir.y = Mathf.Round(targetDir.y);
            targetDir.z = Mathf.Round(targetDir.z);
            //retry round with scaled grid size
            roundStep = GridStep * Mathf.Max(1, targetDir.magnitude);
            targetDir.Normalize();
            // Projecting the offset onto the direction gives the distance along it, which is then
            // rounded to that step; a target equal to the start leaves a zero direction and
            // returns the start.
            var mag = Vector3.Dot(targetPos - startWorldPos, targetDir);
            mag = Mathf.Round(mag / roundStep) * roundStep;
            return targetDir * mag + startWorldPos;
        }
        return null;
    }
}
