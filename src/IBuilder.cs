using UnityEngine;

/// <summary>
/// A tool that builds a part by dragging the mouse: each step gets the mouse position and returns
/// the world position it used, or null when it has none.
/// </summary>
public interface IBuilder
{
    Vector3? OnStart(Vector3 mousePosition);

    Vector3? OnHold(Vector3 mousePosition);

    Vector3? OnEnd(Vector3 mousePosition);
}
