/*
 * Category page that lets a tester trigger a chosen campaign decision point and then closes the
 * admin menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI;

namespace TaldaRio
{
    public class AdminCampaignMenu: AdminMenuCategory<AdminCampaignMenu>
    {
        public const string MENU_TITLE = "Campaign Tester";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminCampaignMenu";

        public Dropdown decisionPointDropdown;
        public UnityEngine.UI.Button decisionPointButton;

        public AdminCampaignMenu() : base()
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

            // The selected dropdown index is later cast straight to DecisionPoint, so option
            // positions must match the enum's underlying values.
            decisionPointDropdown.AddOptions(typeof(CampaignManager.DecisionPoint).EnumNames().ToList());
            decisionPointButton.onClick.AddListener(KnockDecisionPoint);
        }

        void KnockDecisionPoint()
        {
            CampaignManager.KnockDecisionPoint((CampaignManager.DecisionPoint)decisionPointDropdown.value);
            // Closing destroys this page together with the overlay.
            AdminMenu.Close();
        }
    }
}
