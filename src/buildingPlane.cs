/*
 * Keeps a guide plane on the grid at the part under the mouse, turned to face the camera's
 * dominant axis. Each Update snaps that axis, grid-snaps the hit point, then fades the plane in
 * only while its Mode equals the shared static CurrentBuildingMode. Turning and visibility changes
 * run through delayed coroutines, so they lag the input slightly.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class buildingPlane : MonoBehaviour
{
    public enum PlaneMode
    {
        Large,
        Minimal
    }

    public static PlaneMode CurrentBuildingMode;
    public PlaneMode Mode;

    Renderer rend;
    bool visible;
    float opacity;

    private Vector3 forward;
    private Vector3 Forward
    {
        get => forward;
        // A turn starts only when the snapped axis changes, not every frame.
        set
        {
            if (forward != value)
            {
                forward = value;
                StartCoroutine(LookAt(value));
            }
        }
    }

    void Start()
    {
        rend = GetComponentInChildren<Renderer>();
    }

    void Update()
    {
        Vector3 forward = Camera.main.transform.forward;

        float max = Mathf.Max(
            Mathf.Abs(forward.x),
            Mathf.Abs(forward.y),
            Mathf.Abs(forward.z));

        // Gives ±1 on the dominant axis and 0 elsewhere, e.g. (0.3, -0.8, 0.5) becomes (0, -1, 0);
        // components tied for the maximum all keep their sign.
        forward.x = Mathf.Abs(forward.x) >= max ? Mathf.Sign(forward.x) : 0;
        forward.y = Mathf.Abs(forward.y) >= max ? Mathf.Sign(forward.y) : 0;
        forward.z = Mathf.Abs(forward.z) >= max ? Mathf.Sign(forward.z) : 0;

        Forward = forward;

        // While the left button is held, Large mode holds its position, and so does the release
        // frame.
        if (!(Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)) || CurrentBuildingMode == PlaneMode.Minimal)
        {
            Vector3 pos = new Vector3();

            // Part types are tried in this order and the first hit wins.
            BasePart part = ObjectFinder.GetObject<Rotor>(Input.mousePosition, ref pos);

            if (part == null)
                part = ObjectFinder.GetObject<GridPart>(Input.mousePosition, ref pos);

            if (part == null)
                part = ObjectFinder.GetObject<CentralUnit>(Input.mousePosition, ref pos);

            if (part == null)
                part = ObjectFinder.GetObject<Steering>(Input.mousePosition, ref pos);

            if (part != null)
            {
                if (Mode == PlaneMode.Large)
                {
                    // Only the coordinate along the view axis is kept, so with forward (0,0,1) and
                    // a grid step of 0.5, a hit at (1.2, 0.7, 1.3) puts the plane at (0, 0, 1.5).
                    pos.x = forward.x != 0 ? Mathf.Round(pos.x / Grid.GridStep) * Grid.GridStep : 0;
                    pos.y = forward.y != 0 ? Mathf.Round(pos.y / Grid.GridStep) * Grid.GridStep : 0;
                    pos.z = forward.z != 0 ? Mathf.Round(pos.z / Grid.GridStep) * Grid.GridStep : 0;
                }
                else
                {
                    pos.x = Mathf.Round(pos.x / Grid.GridStep) * Grid.GridStep;
                    pos.y = Mathf.Round(pos.y / Grid.GridStep) * Grid.GridStep;
                    pos.z = Mathf.Round(pos.z / Grid.GridStep) * Grid.GridStep;
                }

                transform.position = pos;
            }
        }

        if (visible != ShouldBeVisible())
        {
            // Started every frame while the mismatch lasts; visible flips 0.1 s later.
            StartCoroutine(SetVisibility());
        }

        // The renderer turns off once opacity falls to 0.1 or below.
        opacity = Mathf.Lerp(opacity, visible ? 1 : 0, Time.deltaTime * 7);
        rend.enabled = opacity > .1f;
        rend.material.color = new Color(1, 1, 1, opacity);
    }

    bool ShouldBeVisible()
    {
        return Mode == CurrentBuildingMode;
    }

    IEnumerator SetVisibility()
    {
        yield return new WaitForSeconds(0.1f);
        visible = ShouldBeVisible();
    }

    IEnumerator LookAt(Vector3 forward)
    {
        yield return new WaitForSeconds(0.2f);

        // World up would be parallel to a vertical view axis, so world forward replaces it.
        var up = forward.y == 0 ?
            Vector3.up : Vector3.forward;

        up.x = Mathf.Round(up.x);
        up.y = Mathf.Round(up.y);
        up.z = Mathf.Round(up.z);

        // Aims local z at the chosen up direction and local up against the view axis.
        transform.LookAt(transform.position + up, -forward);
    }
}
