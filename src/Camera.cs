/*
 * Positions and turns the main camera each frame to follow the current rover or to frame a free
 * build position, using mouse and key input. Driving mode runs only while a rover exists;
 * otherwise building mode runs. The two modes keep separate rotation, position and zoom values, so
 * switching back restores each mode's last view. Input deltas are measured against the mouse
 * position saved at the end of the previous Update. TrySetPosition pulls the camera toward the
 * target when the wanted spot overlaps non-rover geometry.
 */
using UnityEngine;

public class camera : MonoBehaviour
{
    /// <summary>
    /// Rover position plus one unit up; keeps its last value when no rover exists, and starts at
    /// the origin.
    /// </summary>
    public Vector3 TargetPosition { get; private set; }

    private GameHandler gameHandler;
    /// <summary>
    /// Written only at the end of Update, after RotateCamera and MoveCamera have used it for their
    /// drag deltas.
    /// </summary>
    private Vector3 previousMousePos;

    private Quaternion buildRotation;
    private Quaternion driveRotation;

    public Vector3 buildingPosition;
    public Vector3 drivingPosition;


    private Vector3 _previousTarget;
    private Vector3 _drivingVelocity;
    private float _tempDriveAngle ;
    /// <summary>
    /// Replaced in Start; the physics probes use its complement, so rover parts, the building plane
    /// and fog volumes never push the camera.
    /// </summary>
    public LayerMask roverLayers;
    /// <summary>
    /// Per-mode zoom set by the scroll wheel; targetDist eases toward whichever belongs to the
    /// active mode.
    /// </summary>
    private float buildingDist = 6;
    private float drivingDist = 6;
    private float targetDist = 6;

    void Start()
    {
        gameHandler = FindObjectOfType<GameHandler>();
        buildRotation = Quaternion.LookRotation(new Vector3(0, 0, 6));
        // Looks backward and downward; combined with the rover heading below, this places the
        // camera behind and above the rover.
        driveRotation = Quaternion.LookRotation(new Vector3(0, -2, -6));

        _drivingVelocity = new Vector3(0, 0, 0);
        _previousTarget = new Vector3(0, 0, 0);
        _tempDriveAngle = 0;

        roverLayers = LayerMask.GetMask("bearings", "buildingPlane", "tires", "beams", "mechanicParts", "motors", "steering", "centralUnit", "rotors",  "FogVolume");
        TargetPosition = new Vector3(0, 0, 0);
    }

    void Update()
    {
        if (gameHandler.CurrentRover != null)
        {
            TargetPosition = gameHandler.CurrentRover.transform.position + Vector3.up;
        }

        if (gameHandler.Mode == GameHandler.GameMode.Driving && gameHandler.CurrentRover != null)
        {
            // Driving mode
            targetDist = Mathf.Lerp(targetDist, drivingDist, Time.deltaTime * 5);
            MoveCamera(ref drivingPosition, ref drivingDist);

            RotateCamera(ref driveRotation);
            // Faces opposite the rover's horizontal heading, so driveRotation's backward view ends
            // up looking along the rover.
            var targetRot = Quaternion.LookRotation(
                -new Vector3(
                    gameHandler.CurrentRover.transform.forward.x,
                    0,
                    gameHandler.CurrentRover.transform.forward.z),
                Vector3.up);

            targetRot = targetRot * driveRotation;
            transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, Time.deltaTime * 3);

            // SmoothDamp keeps its speed in _drivingVelocity between frames, giving about half a
            // second of lag.
            TrySetPosition(Vector3.SmoothDamp(transform.position, TargetPosition - targetRot * Vector3.forward * targetDist, ref _drivingVelocity, 0.5f));
        }
        else
        {
            // Building mode
            targetDist = Mathf.Lerp(targetDist, buildingDist, Time.deltaTime * 5);
            MoveCamera(ref buildingPosition, ref buildingDist);

            RotateCamera(ref buildRotation);
            // Building mode snaps rotation with no smoothing.
            transform.rotation = buildRotation;
            TrySetPosition(buildingPosition - (buildRotation * Vector3.forward * targetDist));
        }

        previousMousePos = Input.mousePosition;
        _previousTarget = TargetPosition;
    }

    private void TrySetPosition(Vector3 pos)
    {
        var probeSize = 0.35f;
        // Checks a 0.35-radius sphere at the wanted spot; the raycast only runs when that sphere
        // overlaps something.
        if (Physics.CheckSphere(pos, probeSize, ~roverLayers))
        {
            var targetToCamera = pos - TargetPosition;
            RaycastHit hit;
            // The ray is extended by the probe radius so a surface just behind the wanted spot
            // still counts.
            if (Physics.Raycast(new Ray(TargetPosition, targetToCamera), out hit, Mathf.Max(0f,targetToCamera.magnitude + probeSize), ~roverLayers))
            {
                Vector3 hitOffset = hit.point - TargetPosition;
                // Backs the hit off by the probe radius, but at least 0.01: a hit 3 units away
                // gives 2.65.
                hitOffset = (Mathf.Max(0.01f, hitOffset.magnitude - probeSize) / hitOffset.magnitude) * hitOffset;
                // The shortened point is used only when it is nearer than the wanted spot.
                transform.position = hitOffset.magnitude<targetToCamera.magnitude ? TargetPosition + hitOffset : pos;
            }
            else
            {
                transform.position = pos;
            }
        }
        else
        {
            transform.position = pos;
        }
    }

    private void RotateCamera(ref Quaternion rotation)
    {
        if (Input.GetMouseButton(2))
        {
            Vector3 dragDelta = Input.mousePosition - previousMousePos;
            var rotScale = dragDelta.magnitude * 0.5f;
            dragDelta.Normalize();
            // Squaring the normalized parts keeps their sign and favours the main drag axis: drag
            // (6,8) gives rotScale 5, so yaw 1.8 and pitch 3.2 degrees.
            dragDelta.x = dragDelta.x * dragDelta.x * Mathf.Sign(dragDelta.x) * rotScale;
            dragDelta.y = dragDelta.y * dragDelta.y * Mathf.Sign(dragDelta.y) * rotScale;
            // Yaw goes about world up through the Euler angles; pitch is applied in the rotated
            // local frame.
            rotation = Quaternion.Euler(rotation.eulerAngles + Vector3.up * dragDelta.x);
            rotation = rotation * Quaternion.Euler(-Vector3.right * dragDelta.y);
        }
    }

    /// <summary>
    /// Shared by both modes and reset to 0 on any frame without key movement.
    /// </summary>
    private float keyMovingSpeed = 0;

    /// <summary>
    /// Perform camera movement
    /// </summary>
    private void MoveCamera(ref Vector3 position, ref float dist)
    {
        bool keyMove = false;
        if (GameHandler.Instance.menuHandler != null && GameHandler.Instance.menuHandler.Mode == MenuHandler.MenuMode.Build)
        {
			Vector3 flatForward = transform.forward;
            flatForward.y = 0;
            // When looking straight down, forward has no horizontal part, so up is used instead.
            if (flatForward.magnitude == 0)
                flatForward = transform.up;
            flatForward.y = 0;
            flatForward.Normalize();
            
            Vector3 flatRight = transform.right;
            flatRight.y = 0;
            flatRight.Normalize();


            // Only one key acts per frame, in the order A, D, W, S, Q, E.
            if (Input.GetKey(KeyCode.A))
            {
                position = position - flatRight * keyMovingSpeed;
                keyMove = true;
            }
            else if (Input.GetKey(KeyCode.D))
            {
                position = position + flatRight * keyMovingSpeed;
                keyMove = true;
            }
            else if (Input.GetKey(KeyCode.W))
            {
                position = position + flatForward * keyMovingSpeed;
                keyMove = true;
            }
            else if (Input.GetKey(KeyCode.S))
            {
                position = position - flatForward * keyMovingSpeed;
                keyMove = true;
            }
            else if (Input.GetKey(KeyCode.Q)){
                position = position + Vector3.up * keyMovingSpeed;
                keyMove = true;
            } else if (Input.GetKey(KeyCode.E)){
                position = position + Vector3.down * keyMovingSpeed;
                keyMove = true;
            }
        }

		if (keyMove) {
            // Speed rises after the move, so the first frame of a key press moves nothing; it then
            // grows by a fifteenth of the gap to 0.05 per frame (0.0033, then 0.0064).
            keyMovingSpeed += (0.05f - keyMovingSpeed) / 15.0f;
		} else {
            keyMovingSpeed = 0;
        }

        if (Input.GetMouseButton(1) && !keyMove)
        {
            // Right-drag pans in the view plane at one unit per 100 pixels.
            Vector3 panDelta = (Input.mousePosition - previousMousePos) / 100;
            position = position - (panDelta.x * transform.right + panDelta.y * transform.up);
        }

        if (!Input.GetMouseButton(0))
        {
            // Each scroll step of +1 shrinks the distance by 10%, clamped to 0.6–16; no zooming
            // while the left button is held.
            dist = dist * (1 - Input.mouseScrollDelta.y / 10);
            dist = Mathf.Clamp(dist, 0.6f, 16);
        }
    }
}
