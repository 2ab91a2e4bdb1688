/*
 * Moves the object each frame, in edit mode as well, around a circle of radius diameter centred on
 * (xPos, zPos) at its current height. It looks at CameraTarget shifted sideways by Offset, and
 * phase advances by speed radians per second.
 */
using UnityEngine;
using UnityEngine.Assertions;

[ExecuteInEditMode]
public class CameraRotator : MonoBehaviour
{
    public Transform CameraTarget;
    [Range(0, 2f * Mathf.PI)] public float phase = 0;
    [Range(-100, 180)] public float xPos = 0;
    [Range(-80, 250)] public float zPos = 0;
    [Range(0, 300)] public float diameter = 0;
    [Range(-0.5f, 0.5f)] public float speed = 0;
    [Range(-60, 60)] public float Offset = 0;

    private void Update()
    {
        if (isActiveAndEnabled)
        {
            transform.position = GetCoords(phase) + new Vector3(xPos, 0, zPos);
            // A horizontal unit vector at right angles to the line of sight, used to aim to one
            // side of the target.
            var tanLeft = Vector3.Cross(Vector3.up, CameraTarget.position - transform.position).normalized;
            transform.LookAt(CameraTarget.position + tanLeft * Offset);
            phase += speed * Time.deltaTime;
        }
    }

    private Vector3 GetCoords(float phase)
    {
        phase %= 2 * Mathf.PI;
        float x = Mathf.Cos(phase) * diameter;
        float z = Mathf.Sin(phase) * diameter;

        return new Vector3(x, transform.position.y, z);
    }
}
