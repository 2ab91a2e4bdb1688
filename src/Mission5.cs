using UnityEngine;

/// <summary>
/// Relies entirely on the base class once setup has run.
/// </summary>
public class Mission5 : BaseMission {
    // Use this for initialization
    void Start () {
	  Init();	
    }
}
