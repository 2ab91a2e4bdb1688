/*
 * Geometry helpers for 3D lines and segments, plus converters between Color arrays and packed RGB
 * bytes and a splitter for camel-case text. The segment checks rely on Unity's Vector3 ==
 * operator, which treats nearly equal vectors as equal, so the results tolerate small
 * floating-point noise.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Treats both inputs as infinite lines given by a point and a direction. For example, point
    /// (0,0,0) with direction (1,0,0) and point (2,-1,0) with direction (0,1,0) give planarFactor 0
    /// and s = 2, so the intersection is (2,0,0).
    /// </summary>
    public static bool LineLineIntersection(
        out Vector3 intersection,
        Vector3 linePoint1,
        Vector3 lineVec1,
        Vector3 linePoint2,
        Vector3 lineVec2)
    {
        Vector3 lineVec3 = linePoint2 - linePoint1;
        Vector3 crossVec1and2 = Vector3.Cross(lineVec1, lineVec2);
        Vector3 crossVec3and2 = Vector3.Cross(lineVec3, lineVec2);

        float planarFactor = Vector3.Dot(lineVec3, crossVec1and2);

        // is coplanar, and not parrallel
        // the tolerance of planarFactor is 0.01
        // due to floating point inaccuracy
        if (Mathf.Abs(planarFactor) < 0.01f && crossVec1and2.sqrMagnitude > 0.01f)
        {
            float s = Vector3.Dot(crossVec3and2, crossVec1and2) / crossVec1and2.sqrMagnitude;
            intersection = linePoint1 + (lineVec1 * s);
            return true;
        }

        intersection = Vector3.zero;
        return false;
    }

    public static string CamelCaseToSpaces(string str)
    {
        var camelCaseToSpacesedString = string.Empty;

        for (int i = 0; i < str.Length; i++)
        {
            if (i > 0)
            {
                // Any character after the first that is unchanged by ToUpper gets a space before
                // it. This includes digits and punctuation, so "MaxSpeed" becomes "Max Speed" and
                // "HP2" becomes "H P 2".
                if (str[i].ToString() == str[i].ToString().ToUpper())
                {
                    camelCaseToSpacesedString += " " + str[i];
                }
                else
                {
                    camelCaseToSpacesedString += str[i];
                }
            }
            else
            {
                camelCaseToSpacesedString += str[i];
            }
        }

        return camelCaseToSpacesedString;
    }

    /// <summary>
    /// Packs three bytes per color and drops alpha. The cast truncates, so 0.5 × 255 = 127.5
    /// becomes 127.
    /// </summary>
    public static byte[] ColorsToBytes(Color[] data)
    {
        var bytes = new List<byte>(data.Length * 3);
        foreach (Color color in data)
        {
            bytes.Add((byte)(color.r * 255f));
            bytes.Add((byte)(color.g * 255f));
            bytes.Add((byte)(color.b * 255f));
        }

        return bytes.ToArray();
    }

    public static Color[] BytesToColors(byte[] data)
    {
        var colors = new List<Color>(data.Length / 3);
        // Trailing bytes that do not fill a full triple are ignored, so 7 bytes give 2 colors.
        // Alpha is always set to 1.
        for (int i = 0; i < data.Length - 2; i += 3)
        {
            colors.Add(new Color(data[i] / 255f, data[i + 1] / 255f, data[i + 2] / 255f, 1));
        }

        return colors.ToArray();
    }

    public static bool IsSameLine(Vector3 aStart, Vector3 aEnd, Vector3 bStart, Vector3 bEnd)
    {
        // Segments match in either direction, so A→B is the same segment as B→A.
        return (aStart == bStart && aEnd == bEnd) || (aEnd == bStart && aStart == bEnd);
    }

    /// <summary>
    /// Returns true for identical segments, or for parallel segments where an endpoint of a lies
    /// strictly inside b. IsPointOnVector only accepts points on b's own direction from bStart, so
    /// merely parallel offset segments are rejected.
    /// </summary>
    public static bool IsSameLinePartially(Vector3 aStart, Vector3 aEnd, Vector3 bStart, Vector3 bEnd)
    {
        if (IsSameLine(aStart, aEnd, bStart, bEnd))
        {
            return true;
        }

        if (IsParallel(aStart, aEnd, bStart, bEnd))
        {
            return IsPointOnVector(aStart, bStart, bEnd) || IsPointOnVector(aEnd, bStart, bEnd);
        }

        return false;
    }

    public static bool IsParallel(Vector3 aStart, Vector3 aEnd, Vector3 bStart, Vector3 bEnd)
    {
        // A zero-length segment normalizes to the zero vector, which is parallel only to another
        // zero-length segment.
        var dirA = (aEnd - aStart).normalized;
        var dirB = (bEnd - bStart).normalized;

        return dirA == dirB || dirA == -dirB;
    }

    /// <summary>
    /// The point must lie exactly along the direction from start to end, and be closer to start
    /// than end is by more than the optional 0.125 margin. With start (0,0,0) and end (1,0,0), the
    /// point (0.5,0,0) passes (1 &gt; 0.625), but (0.9,0,0) fails (1 &gt; 1.025 is false). The
    /// start point itself normalizes to zero and always fails.
    /// </summary>
    public static bool IsPointOnVector(Vector3 point, Vector3 start, Vector3 end,  bool useGridPrecicion = true)
    {
        var vectorEquaiton = end - start;
        var pointLocationEquation = point - start;

        if (pointLocationEquation.normalized == vectorEquaiton.normalized)
        {
            var gridPrecisionOffset = useGridPrecicion ? 0.125f : 0f;

            return vectorEquaiton.magnitude > pointLocationEquation.magnitude + gridPrecisionOffset;
        }

        return false;
    }
}
