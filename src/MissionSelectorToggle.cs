/*
 * Pairs mission and planet numbers with a sibling Toggle and exposes its on state.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionSelectorToggle : MonoBehaviour
{
    public int Mission;
    public int Planet;
    private Toggle toggle;

    /// <summary>
    /// Valid only after Start has cached the Toggle; before that, toggle is null.
    /// </summary>
    public bool IsSelected { get { return toggle.isOn; } }

    void Start()
    {
        toggle = GetComponent<Toggle>();
    }


    // Update is called once per frame
    void Update()
    {
    }
}
