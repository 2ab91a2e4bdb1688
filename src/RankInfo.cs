/*
 * Shows progress toward the next rank as a bar. It counts passed missions on the planet at the
 * career's Level and sets the mask width to that count divided by MissionsToPassEveryLevel, times
 * 320. Update polls the count every frame and, when it changes, eases the bar to the new width.
 * The rank sprite is chosen by Level.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RankInfo : MonoBehaviour {
	public RectMask2D Mask;
	public Image Slider;
	public Image RankImg;

	int missionsCompletedInPlanet;
	float currentProgress;

	// Use this for initialization
	void Awake () {
		missionsCompletedInPlanet = CalcCompletedMissions();
		currentProgress = GetProgress();
		(Mask.transform as RectTransform).sizeDelta = new Vector2(currentProgress * 320, 15);
		MakeRankImage();
	}
	
	// Update is called once per frame
	void Update () {
		var completed = CalcCompletedMissions();
		if(completed != missionsCompletedInPlanet) {
			missionsCompletedInPlanet = completed;
			StartCoroutine(Animate(GetProgress()));
		}
	}

	float GetProgress()
	{
		// 3 of 4 passed gives 0.75, a 240-pixel bar. Passing more than 4 still clamps to 1.
		return Mathf.Clamp01(missionsCompletedInPlanet / (float)CareerDataModel.MissionsToPassEveryLevel);
	}

	IEnumerator Animate(float progress) 
	{
		const float seconds = 2.0f;

		// Unscaled time keeps the bar moving while the game menu holds time scale at 0.
		for(float t = 0.0f; t < seconds; t += Time.unscaledDeltaTime)
		{
			var p = Easing.CubicEaseInOut(t, currentProgress, progress, seconds);
			(Mask.transform as RectTransform).sizeDelta = new Vector2(p * 320, 15);
			yield return null;
		}

		currentProgress = progress;
		MakeRankImage();
	}

	void MakeRankImage()
	{
		var s = string.Format("images/rank{0}", UserSession.Instance.Career.Level);
		RankImg.sprite = Resources.Load<Sprite>(s);
	} 

	int CalcCompletedMissions()
	{
		var planets = UserSession.Instance.Career.Planets;
		// Level equals Planets.Count once every planet is finished. With 2 planets that is 2,
		// which is clamped to index 1.
		var planet = planets[Mathf.Min(UserSession.Instance.Career.Level, planets.Count - 1)];
		return planet.Missions.Where(m => m.Passed).Count();
	}
}
