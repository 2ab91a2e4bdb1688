/*
 * In career building, Escape opens the mission menu only when that menu is not already shown and
 * the menu mode is Build or None. Teleport calls SwitchWorld(true) when the handler is a
 * CareerBuilding.
 */
using UnityEngine;

public class MenuBar : MonoBehaviour {

	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape) && GameHandler.Instance is CareerBuilding && !(GameHandler.Instance as CareerBuilding).Mission.gameMenu.isActiveAndEnabled)
        {
            if(GameHandler.Instance.menuHandler.Mode == MenuHandler.MenuMode.Build || GameHandler.Instance.menuHandler.Mode == MenuHandler.MenuMode.None)
                OpenMenu();
        }
	}

    public void OpenMenu()
    {
        var game = GameHandler.Instance as CareerBuilding;
        game.Mission.ShowMenu();
    }

    public void Teleport()
    {
        var building = GameHandler.Instance as CareerBuilding;
        if(building!=null)
            building.SwitchWorld(true);
    }
}
