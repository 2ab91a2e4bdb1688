/*
 * Wraps a UI Toggle for slot selection: IsSelected reads the toggle's state, and SetColor tints
 * its "Background" child image.
 */
using UnityEngine;
using UnityEngine.UI;

public class SlotSelectorToggle: MonoBehaviour {
	public int Slot;
	public Toggle toggle;
	public bool IsSelected { get { return toggle.isOn; } }

	public bool Broken;

    void Start()
    {
		Broken = false;
		// Replaces any inspector-assigned toggle with the one on this object.
		toggle = GetComponent<Toggle>();
	}

    void Update()
    {
        
    }

	public void SetColor(Color color) {
		var background = toggle.transform.Find("Background").GetComponent<Image>();
		background.color = color;
	}
}
