/*
 * Mission with no extra rule; Start only runs the base Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitanMission2 : BaseMission
{
    private void Start()
    {
        Init();
    }
}
