using UnityEngine;

/// <summary>
/// Only runs the base setup; success checking is left to the base class.
/// </summary>
public class Mission4 : BaseMission {
    // Use this for initialization
    void Start () {
	  Init();	
    }
}
