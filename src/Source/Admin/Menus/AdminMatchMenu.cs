/*
 * Category page with one button that asks the game client for a room match using the text in the
 * page's input field.
 */
using UnityEngine;

using TaldaRio;
using TaldaRio.UI;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class AdminMatchMenu: AdminMenuCategory<AdminMatchMenu>
    {
        public const string MENU_TITLE = "Match";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminMatchMenu";
        public const int MAX_LINES = 100;

        public AdminMatchMenu() : base()
        {
        }

        public static AdminMenu.Category CreateCategory()
        {
            var category = new AdminMenu.Category();
            category.AdminOnly = false;
            category.Title = MENU_TITLE;
            category.PrefabResource = MENU_PREFAB;

            return category;
        }

        public override void OnOpen()
        {
            base.OnOpen();

            // Both controls are found by name anywhere under this page's object.
            UnityEngine.UI.Button buttonMatch = GetChild<UnityEngine.UI.Button>("ButtonMatch");
            buttonMatch.onClick.AddListener(() =>
            {
                // Looked up on each click, so the text present at click time is sent.
                UnityEngine.UI.InputField inputMatch = GetChild<UnityEngine.UI.InputField>("InputMatch");
                GameClient.Instance.RequestRoomMatch(inputMatch.text);
            });
        }
    }
}
