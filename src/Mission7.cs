using UnityEngine;

/// <summary>
/// Only base setup here; no success override of its own.
/// </summary>
public class Mission7 : BaseMission {
     
    // Use this for initialization
    void Start () {
	  Init();	
    }
}
