/*
 * Copies the assigned main camera's position and rotation every frame; nothing happens while it is
 * unassigned.
 */
using UnityEngine;

public class GalleryCapturerCamera : MonoBehaviour
{
    public Transform MainCamera;

    void Start()
    {
    }

    void Update()
    {
        if (MainCamera != null)
        {
            transform.position = MainCamera.position;
            transform.rotation = MainCamera.rotation;
        }
    }
}
