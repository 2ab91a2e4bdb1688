/*
 * Drives the main menu: opening the sandbox, starting or loading a career, and removing saved
 * players. CreateCareerList builds one selector per stored player and subscribes to its removal
 * event. PlayerRemoved remembers the chosen name and shows a confirmation. RemovePlayer then
 * deletes that player and rebuilds the list, or CancelRemovingPlayer forgets the name.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine;
using System.Linq;

public class MainMenu : MonoBehaviour {
    private Animator menuAnimator;
    public VerticalLayoutGroup usersContainer;
    public GameObject userTemplate;
    public GameObject RemovePlayerQuery;
    string playerToRemove;
    static GameObject _music = null;

    void Awake()
    {
        menuAnimator = GetComponent<Animator>();
        MenuMusic.Instance.Play();
        Application.targetFrameRate = 80;
    }

    public void OpenSandbox()
    {
        menuAnimator.SetTrigger("Start");
        SceneManager.LoadSceneAsync("sandbox");
        // When CreatePlayer returns false, the existing sandbox player is selected instead.
        if(!UserSession.Instance.CreatePlayer(Sandbox._playerName))
            UserSession.Instance.SelectPlayer(Sandbox._playerName);
        // The scene load above is asynchronous, so the session is set up while the load is still
        // running.
        UserSession.Instance.Career.CurrentMission = null;
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void CreateNewCareer(TextMeshProUGUI name)
    {
        CareerStorageModel.CreatePlayer(name.text);
        UserSession.Instance.SelectPlayer(name.text);
        SceneManager.LoadSceneAsync("missionMenuScene");
    }

    public void LoadCareer()
    {
        // selectors is filled only by CreateCareerList, so it must have run first. If no player is
        // selected, no scene is loaded.
        var selected = selectors.FirstOrDefault(p => p.IsSelected);
        if (selected != null)
        {
            UserSession.Instance.SelectPlayer(selected.PlayerName);
            SceneManager.LoadSceneAsync("missionMenuScene");
        }
    }

    public void ClearData()
    {
        // Removes every PlayerPrefs key, not only player entries.
        PlayerPrefs.DeleteAll();
    }

    List<PlayerSelector> selectors;
    public void CreateCareerList()
    {
        selectors = new List<PlayerSelector>();
        var children = new List<GameObject>();
        // Existing entries are gathered first and then destroyed; Destroy takes effect at the end
        // of the frame.
        foreach (Transform child in usersContainer.transform) children.Add(child.gameObject);
        children.ForEach(child =>
        {
            Destroy(child);
        });
        var players = CareerStorageModel.GetPlayers();
        if (players != null)
        {
            foreach (var player in players)
            {
                var selector = Instantiate(userTemplate, usersContainer.transform);
                // Zeroes z in the anchored position and resets the scale after parenting under the
                // layout container.
                selector.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(selector.transform.position.x, selector.transform.position.y, 0);
                selector.transform.localScale = new Vector3(1,1,1);
                var nameText = selector.transform.Find("Name").GetComponent<TextMeshProUGUI>();
                var playerSelector = selector.GetComponentInChildren<PlayerSelector>();
                playerSelector.PlayerName = player;
                selectors.Add(playerSelector);
                playerSelector.OnRemoved += PlayerRemoved;
                nameText.SetText(player);
                var toggle = selector.GetComponentInChildren<Toggle>();
                // All entries share the container's ToggleGroup, so at most one player can be
                // selected.
                toggle.group = usersContainer.GetComponent<ToggleGroup>();
            }
        }
    }

    private void PlayerRemoved(object sender, EventArgs args)
    {
        var selector = sender as PlayerSelector;
        // Only the name is stored; nothing is deleted until RemovePlayer confirms.
        playerToRemove = selector.PlayerName;
        RemovePlayerQuery.SetActive(true);
    }

    public void RemovePlayer()
    {
        // With no pending name the dialog still closes and the list is rebuilt.
        if (playerToRemove != null)
        {
            CareerStorageModel.DeletePlayer(playerToRemove);
            playerToRemove = null;
        }
        RemovePlayerQuery.SetActive(false);
        CreateCareerList();
    }

    public void CancelRemovingPlayer()
    {
        RemovePlayerQuery.SetActive(false);
        playerToRemove = null;
    }
}
