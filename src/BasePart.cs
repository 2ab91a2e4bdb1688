/*
 * Base component for buildable parts. It tracks an id, key bindings for each action, a pulsing
 * selection highlight and whether the part takes part in physics. Init, run from a part's Start or
 * by a builder, records the spawn pose and original material colours. It also schedules id
 * assignment two frames later, so an id set in the meantime by loading code is kept. Ids set here
 * go into one static set shared by all parts, and a fresh Guid is redrawn until it is not in that
 * set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class BasePart : MonoBehaviour
{
	public bool BuildingMode = true;
	protected Color[] materialColors;
	public string Id;
	public string OwnId;

	public string ConnectedCU;

	public Vector3 InitPos;
	public Quaternion InitRot;

	private Renderer _renderer;

	protected List<KeyCode> actions = new List<KeyCode>();
	public bool IsActive { get; private set;}
	public bool IsSelected { get; protected set;}

	/// <summary>
	/// Grows the list by repeating code until the index exists; setting action 2 on an empty list
	/// fills slots 0 to 2 with that key.
	/// </summary>
	public void SetKey(int action, KeyCode code)
	{
		while (actions.Count < action+1)
		{
			actions.Add(code);
		}

		actions[action] = code;
	}

	/// <summary>
	/// Out-of-range actions fall back to the last bound key, or KeyCode.None when none is bound.
	/// </summary>
	public KeyCode GetActionKey(int action)
	{
		if(actions.Count > action)
		{
			return actions[action];
		}

		return actions.LastOrDefault();
	}

	public virtual void Init()
	{
		IsActive = true;
		InitPos = this.transform.position;
		InitRot = this.transform.rotation;
		StartCoroutine(CheckId());
		IsSelected = false;
		_renderer = GetComponentInChildren<Renderer>();
		var materials = _renderer.materials;
		materialColors = new Color[materials.Length];
		for (int i = 0; i < materialColors.Length; i++)
		{
			materialColors[i] = materials[i].color;
		}
	}

	IEnumerator CheckId()
	{
		// Two frames pass before a random id is drawn, so a SetId made right after creation is not
		// overwritten.
		yield return null;
		yield return null;

		if (String.IsNullOrEmpty(Id))
		{
			string id;
			do
			{
				id = Guid.NewGuid().ToString();
			} while (usedGuids.Contains(id));
			SetId(id);
		}
	}

	public void SetId(string id)
	{
		if (id == null) return;
		OwnId = id;
		// Everything up to and including the first "rover:" is cut from OwnId, while Id is
		// RoverBuilder.RoverId followed by the id exactly as given.
		if (OwnId.Contains("rover:")) OwnId = OwnId.Substring(OwnId.IndexOf("rover:") + 6); 
		usedGuids.Add(id);
		Id = RoverBuilder.RoverId + id;
	}

	public virtual void SetSelected(bool value)
	{
		IsSelected = value;
	}

	public virtual void CheckColoring()
	{
		if (IsSelected)
		{
			// Cosine runs from -1 to 1, so the added brightness pulses between 0 and 0.5 about 1.6
			// times per second.
			var brightness = Mathf.Cos(Time.time * 10) * 0.25f + 0.25f;

			SetAdditiveColor(new Color(brightness, brightness, brightness));
		}
		else
		{
			SetAdditiveColor(new Color(0, 0, 0));
		}
	}

	private void SetAdditiveColor(Color col)
	{
		// Adds to the colours saved by Init rather than the current ones, so repeated calls do not
		// build up; parts not yet initialised are left alone.
		if (materialColors != null && _renderer != null)
			for (int i = 0; i < materialColors.Length && i < _renderer.materials.Length; i++)
				_renderer.materials[i].color = new Color(materialColors[i].r + col.r, materialColors[i].g + col.g, materialColors[i].b + col.b);
	}

	private static HashSet<string> usedGuids = new HashSet<string>();

	public virtual void OnDeletedByUser() {

	}

	public virtual object ToSerializable()
	{
		return null;
	}

	/// <summary>
	/// An inactive part is kinematic, invisible and without colliders; ConnectPartToOtherGridParts
	/// skips it.
	/// </summary>
	public void SetActive(bool value)
	{
		var rb = GetComponentInChildren<Rigidbody>();
		if(rb != null)
		{
			rb.isKinematic = !value;
			rb.detectCollisions = value;
		}
		var renderers = GetComponentsInChildren<Renderer>();
		foreach(var renderer in renderers)
		{
			renderer.enabled = value;
		}
		var colliders = GetComponentsInChildren<Collider>();
		foreach(var collider in colliders)
		{
			collider.enabled = value;
		}
		IsActive = value;
	}
}
