/*
 * Draws a spring as a child "springs" container of segment models. When building, it rebuilds the
 * segments to fit the given length. Afterwards, it stretches that container along local z by the
 * ratio of the new scale to the built one.
 */
using System.Collections.Generic;
using UnityEngine;

public class Spring : MechanicPart {
	private GameObject Springs;
	private float initScale = 1f;
	
	// Use this for initialization
	void Start () {
		Init();
	}

	/// <summary>
	/// The container is created only once, so calling Init again does not duplicate it.
	/// </summary>
	public override void Init() {
		base.Init();
        if (Springs == null) {
			Springs = new GameObject("springs");
			Springs.transform.parent = transform;
			Springs.transform.localPosition = Vector3.zero;
		}
	}

	// Update is called once per frame
	void Update () {
		if(IsActive && Joint != null) {
			UpdatePositionAndScale();
        }
	}

	/// <summary>
	/// The joint lives on the start beam (SpringBuilder adds it there), so destroying the spring
	/// does not remove it by itself.
	/// </summary>
	public void OnDestroy() {
        if (Joint != null) {
			Destroy(Joint);
        }
    }

	protected override void OnSetScale(float scale, bool building) {
		base.OnSetScale(scale, building);
		if (building) {
			initScale = scale;
			var list = new List<GameObject>();
			foreach (Transform child in Springs.transform) {
				list.Add(child.gameObject);
			}
			list.ForEach(child => Destroy(child));

			var segmentLength = 0.1f;
			// Segments are spaced 0.1 apart along local z and centered on the origin: scale 0.35
			// gives 3 segments at z -0.15, -0.05 and 0.05.
			int count = Mathf.FloorToInt(scale / segmentLength);
			var segmentStep = Vector3.forward * segmentLength;
			var segmentPrefab = Resources.Load<GameObject>("prefabs/SpringPart");
			for (int i = 0; i < count; i++) {
				var position = (i - count / 2f) * segmentStep;
				var seg = Instantiate(segmentPrefab, position, Quaternion.identity, Springs.transform);
				seg.transform.localRotation = Quaternion.identity;
				seg.transform.localPosition = position;
			}
			Springs.transform.localScale = new Vector3(1, 1, 1);
		}
        else {
			// Built at 0.4 and now at 0.6, the container is stretched 1.5 along z instead of
			// rebuilding its segments.
			var springScale = scale / initScale;
			Springs.transform.localScale = new Vector3(1, 1, springScale);
		}
		
	}

	public override object ToSerializable() {
		return new SerializableSpring {
			StartPos = StartPos,
			EndPos = EndPos,
			MainBeamId = startBeam.OwnId,
			Id = OwnId
		};
	}
}
