/*
 * An admin menu category with one action: reset the lobby tutorial step to 0 and save the user
 * settings to the server. While the save is running, the button is locked and shows a waiting
 * caption. When the save completes, its result appears in green or red.
 */
using TaldaRio.Settings;
using UnityEngine;
using UnityEngine.UI;
using Sfs2X.Entities.Data;

public class PrefsAdminMenu : TaldaRio.AdminMenuCategory<TaldaRio.AdminGameMenu> {
    public const string MENU_TITLE = "Remote Prefs";
    public const string MENU_PREFAB = "AdminMenu/Menus/PrefsAdminMenu";

    public static TaldaRio.AdminMenu.Category CreateCategory() {
        TaldaRio.AdminMenu.Category category = new TaldaRio.AdminMenu.Category();
        category.AdminOnly = true;
        category.Title = MENU_TITLE;
        category.PrefabResource = MENU_PREFAB;

        return category;
    }

    public Button lobbyResetButton;
    public Text lobbyResetButtonText;

    public override void OnOpen() {
        base.OnOpen();
        // The listener is added each time the menu opens.
        lobbyResetButton.onClick.AddListener(ResetLobbyTutorial);
    }

    private void ResetLobbyTutorial() {
        lobbyResetButtonText.color = Color.gray;
        lobbyResetButtonText.text = "Resetting... Wait!";
        // Locked during the save so a second click cannot start another reset while the first is
        // pending. Nothing in this method unlocks it again.
        lobbyResetButton.interactable = false;

        // Reset locally first, because SaveUserSettings saves the current settings, which must
        // already hold step 0.
        TutorialUserSettings.Step = 0;
        TaldaRio.GameClient.SaveUserSettings(success => {
            lobbyResetButtonText.color = success ? Color.green : Color.red;
            lobbyResetButtonText.text = (success ? "Tutorial reset success" : "Tutorial reset failed! Check the logs");
        });
    }
}
