/*
 * Holds one player's entry: a child Toggle found in Start holds whether it is selected, and Remove
 * raises OnRemoved with this object as the sender.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PlayerSelector : MonoBehaviour
{
    public string PlayerName;
    Toggle toggle;

    public bool IsSelected {
        get
        {
            return toggle.isOn;            
        }
    }

    public EventHandler OnRemoved;

    // Use this for initialization
    void Start()
    {
        toggle = GetComponentInChildren<Toggle>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Remove()
    {
        if (OnRemoved != null)
        {
            OnRemoved(this, null);
        }
    }
}
