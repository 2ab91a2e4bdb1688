/*
 * Drives the mission selection screen. Start clears the planet list and builds one card per career
 * planet, whose toggles share one ToggleGroup and record their planet index. It picks a default
 * mission, then shows the player's name and total passed missions. Turning a toggle on plays a
 * sound and, one frame later, reads the selection into planet and mission, makes it the career's
 * CurrentMission, refreshes the text and swaps in that mission's ground preview. BeginMission
 * rereads the selection before loading the building scene.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MissionMenuHandler : MonoBehaviour {
    public VerticalLayoutGroup PlanetsLayout;
    public GameObject PlanetTemplate;
    ToggleGroup MissionGroup;
    public GameObject PlayerInfo;
    public TextMeshProUGUI MissionName;
    public TextMeshProUGUI MissionObjective;
    public Image MissionRankImage;
    public GameObject PassedText;

    public AudioSource AudioSource;
    public AudioClip ButtonSound;

    List<MissionSelectorToggle> missionSelectors;

    /// <summary>
    /// -1 means nothing has been selected yet. CheckSelection overwrites these only when some
    /// selector is selected.
    /// </summary>
    int planet = -1;
    int mission = -1;
    
    public Transform PlanetTransform;

	// Use this for initialization
	void Start ()
    {
        MissionGroup = PlanetsLayout.GetComponent<ToggleGroup>();
        CreatePlanets();
        CreatePlayerInfo();
        MenuMusic.Instance.Play();
	}

    public void Back()
    {
        SceneManager.LoadSceneAsync("mainMenuScene");
    }

    public void BeginMission()
    {
        CheckSelection();
        if(mission >= 0 && planet >= 0)
        {
            UserSession.Instance.Career.CurrentMission = UserSession.Instance.Career.Planets[planet].Missions[mission];
            SceneManager.LoadSceneAsync("careerBuildingScene");
        }
    }

    void CreatePlanets()
    {
        missionSelectors = new List<MissionSelectorToggle>();

        List<GameObject> children = new List<GameObject>();
        // Children are collected first and then destroyed, so the transform is not changed while
        // it is being enumerated.
        foreach (Transform child in PlanetsLayout.transform) children.Add(child.gameObject);
        children.ForEach(child => Destroy(child));

        bool defaultTogSelected = false;
        for(int i = 0; i < UserSession.Instance.Career.Planets.Count; i++)
        {
            var planetCard      = Instantiate(PlanetTemplate, PlanetsLayout.transform);
            var planetImg       = planetCard.transform.Find("PlanetImage").GetComponent<Image>();
            var rankImg         = planetCard.transform.Find("RankImage").GetComponent<Image>();

            planetImg.sprite    = UserSession.Instance.Career.Planets[i].Img;
            rankImg.sprite      = UserSession.Instance.Career.Planets[i].RankImg;

            var toggles         = planetCard.GetComponentsInChildren<Toggle>();

            foreach(var tog in toggles)
            {
                tog.group       = MissionGroup;

                var selector    = tog.GetComponent<MissionSelectorToggle>();
                selector.Planet = i;
                missionSelectors.Add(selector);
            } 

            // Stops at whichever runs out first, the planet's missions or the card's toggles, so
            // extra toggles stay unstyled.
            for(int j = 0; j < UserSession.Instance.Career.Planets[i].Missions.Count && j < toggles.Length; j++)
            {
                var tog                 = toggles[j];
                var background          = tog.transform.Find("Background").GetComponent<Image>();
                background.color        = UserSession.Instance.Career.Planets[i].Missions[j].Passed ? 
                                          new Color(0.57f, 0.83f, 0.57f) : new Color(0.5f, 0.5f, 0.5f);

                // A planet's missions unlock once Level reaches its index. Level 1 unlocks Mars
                // and Titan, and after everything is passed Level equals Planets.Count, so every
                // planet stays unlocked.
                tog.interactable        = UserSession.Instance.Career.Level >= i;

                // The first unlocked, unpassed mission across all planets becomes the default, and
                // the flag keeps later ones from taking over.
                if(tog.interactable && !defaultTogSelected && !UserSession.Instance.Career.Planets[i].Missions[j].Passed)
                {
                    tog.isOn = true;
                    defaultTogSelected = true;
                }
                else if(!tog.interactable) {
                    var text        = tog.transform.Find("TextMeshPro Text").GetComponent<TextMeshProUGUI>();
                    text.color      = new Color(1, 1, 1, .5f);
                }
            }

            // This does not set the flag, so each later card that finds no default also turns its
            // first toggle on.
            if(!defaultTogSelected) {
                toggles.FirstOrDefault().isOn = true;
            }

            foreach(var tog in toggles)
            {
                tog.onValueChanged.AddListener(CheckSceneInfo);
            }
        }

        // Listeners are added after the default toggles are set, so those initial changes fire
        // nothing. This call shows the info once, with the button sound.
        CheckSceneInfo(true);
    }

	void CreatePlayerInfo()
	{
		var playerName		= PlayerInfo.transform.Find("PlayerName").GetComponent<TextMeshProUGUI>();
		var missionsCompleted = PlayerInfo.transform.Find("MissionsCompleted").GetComponent<TextMeshProUGUI>();
	
		playerName.text 	= UserSession.Instance.Name.ToUpper();
		missionsCompleted.text = UserSession.Instance.Career.Planets
                                    .SelectMany(p => p.Missions)
                                    .Count(m => m.Passed)
                                    .ToString();
	}

    void CheckSceneInfo(bool isOn)
    {
        if(isOn) {
            AudioSource.PlayOneShot(ButtonSound);
            StartCoroutine(DoCheckSceneInfo());
        }
    }

    /// <summary>
    /// Also sets CurrentMission, so only browsing the list already changes the career's selection.
    /// </summary>
    System.Collections.IEnumerator DoCheckSceneInfo()
    {
        // Waits one frame so the selection is read after this frame's toggle changes.
        yield return null;

        var selectedToggle = CheckSelection();
        if(selectedToggle != null)
        {
            UserSession.Instance.Career.CurrentMission = UserSession.Instance.Career.Planets[planet].Missions[mission];
            MissionName.text = string.Format("MISSION {0}", mission + 1);
            MissionObjective.text = UserSession.Instance.Career.Planets[planet].Missions[mission].Description;
            MissionRankImage.sprite = UserSession.Instance.Career.Planets[planet].RankImg;
            PassedText.SetActive(UserSession.Instance.Career.Planets[planet].Missions[mission].Passed);
        }
        
        // Change Displayed
        List<GameObject> children = new List<GameObject>();
        foreach (Transform child in PlanetTransform) children.Add(child.gameObject);
        children.ForEach(child => Destroy(child));


        // Uses planet and mission as last stored, even when no selector is selected now.
        Instantiate(
            Resources.Load<GameObject>(UserSession.Instance.Career.Planets[planet].Missions[mission].GroundMesh), 
            PlanetTransform);
    }

    /// <summary>
    /// Leaves planet and mission unchanged when no selector is selected, and returns null in that
    /// case.
    /// </summary>
    MissionSelectorToggle CheckSelection()
    {
        var selected = missionSelectors.FirstOrDefault(t => t.IsSelected);
        if(selected != null)
        {
            mission = selected.Mission;
            planet = selected.Planet;
            return selected;
        }

        return null;
    }
}
