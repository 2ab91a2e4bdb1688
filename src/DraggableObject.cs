/*
 * Provides a placement preview that follows the mouse while a part is being built. Each frame
 * SetDraggableTransform asks the builder matching DraggableType for a valid position and sets
 * valid. When no builder gives one, it parks the preview on the nearest beam or at the camera's
 * building distance. The scroll wheel changes an orientation counter that is passed to those
 * builders. While the left button is held, bearings highlight the beams they would join and tires
 * tint red on invalid spots. On release, BuildCallback fires only if the last position was valid,
 * the building plane is shown again and the preview destroys itself.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggableObject: MonoBehaviour
{
    public Action<Vector3, Vector3, int> BuildCallback;

    RoverBuilder builder;
    Renderer planeRenderer;

    Material mainMaterial;
    Color mainColor;

    /// <summary>
    /// Accumulated scroll steps with no bound; each builder decides how to read the value.
    /// </summary>
    int orientation;

    public enum DraggableTypes
    {
        Undefined,
        Bearing,
        Tire,
        Motor,
        Steering,
        Rotor,
    }

    public DraggableTypes DraggableType;

    bool valid;
    EventSystem eventSystem;

    void Start ()
    {
        builder = FindObjectOfType<RoverBuilder>();
        buildingPlane plane = FindObjectOfType<buildingPlane>();
        if (plane != null)
        {
            planeRenderer = plane.GetComponentInChildren<Renderer>();
        }
        eventSystem = FindObjectOfType<EventSystem>();

        // Reading .material gives this renderer its own material instance, so tinting affects only
        // the preview; mainColor is kept so the tint can be reset.
        mainMaterial = GetComponentInChildren<Renderer>().material;
        mainColor = mainMaterial.color;
        gameObject.layer = LayerMask.NameToLayer("draggable");
    }

    void Update ()
    {
        // Runs before the button checks so that dragPos and valid reflect this frame.
        Vector3 dragPos = SetDraggableTransform(Input.mousePosition);
        // The model that AddModel hides is shown once the pointer is no longer over a UI element.
        if (!eventSystem.IsPointerOverGameObject())
        {
            GetComponentInChildren<Renderer>().enabled = true;
        }
        // The scroll delta is truncated to an int, so one notch of 1.0 adds 1.
        orientation += (int)Input.mouseScrollDelta.y;

        if (Input.GetMouseButtonUp(0))
        {
            // valid comes from this frame's SetDraggableTransform, so releasing over an invalid
            // spot places nothing.
            if (BuildCallback != null && valid)
                BuildCallback(dragPos, transform.forward, orientation);
            if (planeRenderer != null)
                planeRenderer.enabled = true;
            // Destroy takes effect at the end of the frame, so the bearing cleanup below still
            // runs.
            Destroy(gameObject);
            // Clears the beam highlights that the held-button branch set.
            if (DraggableType == DraggableTypes.Bearing)
            {
                var beams = FindObjectsOfType<Beam>().ToList();
                foreach (var b in beams)
                {
                    b.ConnectedBearingSelected = false;
                }
            }
        }
        else if (Input.GetMouseButton(0))
        {
            if (planeRenderer != null)
                planeRenderer.enabled = false;
            if (DraggableType == DraggableTypes.Bearing)
            {
                // Beams the bearing would attach to at the current position and orientation are
                // highlighted, and all other beams are cleared.
                var secondaries = builder.BearingBuilder.GetSecondaryBeams(transform.position, orientation);
                var beams = FindObjectsOfType<Beam>().ToList();

                foreach (var b in beams)
                {
                    if (secondaries.Contains(b))
                    {
                        b.ConnectedBearingSelected = true;
                    }
                    else
                    {
                        b.ConnectedBearingSelected = false;
                    }
                }
            }

            else if (DraggableType == DraggableTypes.Tire)
            {
                var position = dragPos;
                var part = ObjectFinder.GetNearestGridPart(dragPos, ref position);

                // This check only sets the tint; building is gated by valid, set in SetDraggableTransform.
                var isValidTirePos = TireBuilder.IsValidPos(part, transform);

                if (!isValidTirePos)
                {
                    // Invalid tire positions are tinted light red.
                    mainMaterial.color = new Color(1, 0.3f, 0.3f);
                }
                else
                {
                    mainMaterial.color = mainColor;
                }
            }
        }
    }

    Vector3 SetDraggableTransform(Vector3 mousePos)
    {
        // pos stays null for Undefined, so a draggable of that type is never valid.
        Vector3? pos = null;
        if (DraggableType == DraggableTypes.Bearing)
        {
            pos = builder.BearingBuilder.TryDefinePosition(mousePos, orientation, transform);
        }
        else if (DraggableType == DraggableTypes.Tire)
        {
            pos = builder.TireBuilder.TryDefinePosition(mousePos, orientation, transform);
        }
        else if (DraggableType == DraggableTypes.Motor)
        {
            // The motor builder takes no orientation.
            pos = builder.MotorBuilder.TryDefinePosition(mousePos, transform);
        }
        else if (DraggableType == DraggableTypes.Steering)
        {
            pos = builder.SteeringBuilder.TryDefinePosition(mousePos, orientation, transform);
        }
        else if (DraggableType == DraggableTypes.Rotor)
        {
            pos = builder.RotorBuilder.TryDefinePosition(mousePos, orientation, transform);
        }

        if (pos != null)
        {
            valid = true;
            return pos.Value;
        }
        else
        {
            valid = false;
            Debug.Log("Eipäs ookkaan validi paikka!!" + DateTime.Now.Millisecond);
            Vector3 worldPos = new Vector3();
            // Fallback: if ObjectFinder returns a beam, the preview is moved to that beam's
            // nearest point.
            Beam nearestBeam = ObjectFinder.GetObject<Beam>(mousePos, ref worldPos);
            if (nearestBeam != null)
            {
                worldPos = nearestBeam.GetNearestPoint(worldPos);
            }
            else//draggable on air, set on a fixed distance
            {
                // With no beam, the point is set at a depth equal to the camera's distance from
                // its building position, so the preview floats at a fixed distance.
                worldPos = Camera.main.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, (Camera.main.transform.position - Camera.main.GetComponent<camera>().buildingPosition).magnitude));

            }
            // The fallback position is applied and returned so Update still has a drag position.
            transform.position = worldPos;
            return worldPos;
        }
    }

    public void AddModel(string name)
    {
        // Loads the prefab from Resources/prefabs/<name> and makes it a child centred on this
        // object.
        GameObject prefab = Resources.Load<GameObject>(string.Format("prefabs/{0}", name));
        var obj = Instantiate(prefab, transform);
        obj.transform.localPosition = new Vector3();
        var colliders = obj.GetComponentsInChildren<Collider>();
        foreach (var c in colliders)
        {
            // Removing the colliders leaves the preview with no physical presence and nothing for
            // raycasts to hit.
            Destroy(c);
        }
        // The model starts hidden, and Update shows it once the pointer leaves the UI.
        obj.GetComponentInChildren<Renderer>().enabled = false;
    }
}
