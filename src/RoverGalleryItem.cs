/*
 * Handles a single gallery entry. It swaps its hint and delete labels on pointer events, copies
 * its named rover into the current slot, and raises OnRemove so the owning menu deletes the stored
 * rover.
 */
using System;
using TMPro;
using UnityEngine;

public class RoverGalleryItem : MonoBehaviour {
	public string RoverName;
	public TextMeshProUGUI HintText;
	public TextMeshProUGUI DeleteText;

	public event EventHandler<StringEventArg> OnRemove;

	public class StringEventArg : EventArgs {
		public string Name;
	}
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void MouseOver() {
		if (DeleteText != null) {
			DeleteText.enabled = false;
		}
		HintText.enabled = true;
	}

	public void OnRemovingOver() {
		HintText.enabled = false;
		DeleteText.enabled = true;
	}

	public void OnRemovingExit() {
		DeleteText.enabled = false;
	}

	public void MouseExit() {
		HintText.enabled = false;
	}

	/// <summary>
	/// The builder handler's SaveAndAddRoverToHistory is passed as the copy callback, and the menu
	/// switches back to building right away.
	/// </summary>
	public void CopyToSlot() {
		GameHandler.Instance.CopyFromGallery(RoverName, GameHandler.Instance.builderHandler.SaveAndAddRoverToHistory);
		GameHandler.Instance.menuHandler.BackToBuilding();
	}

	/// <summary>
	/// Only raises the event; deleting the stored rover and rebuilding the list are left to
	/// subscribers such as RoverGalleryMenu.
	/// </summary>
	public void Remove() {
		OnRemove?.Invoke(this, new StringEventArg {
			Name = RoverName
		});
	}
}
