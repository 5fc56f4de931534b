/*
 * Admin-only category page listing one toggle per integration type; flipping a toggle writes the
 * new state through IntegrationSettings straight away.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI;

namespace TaldaRio
{
    public class AdminIntegrationsMenu: AdminMenuCategory<AdminIntegrationsMenu>
    {
        public const string MENU_TITLE = "Integrations Settings";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminIntegrationsMenu";

        public GameObject integrationItemPrefab;

        private ScrollRect scrollPanel;

        public AdminIntegrationsMenu() : base()
        {
        }

        public static AdminMenu.Category CreateCategory()
        {
            var category = new AdminMenu.Category();
            category.AdminOnly = true;
            category.Title = MENU_TITLE;
            category.PrefabResource = MENU_PREFAB;

            return category;
        }

        public override void OnOpen()
        {
            base.OnOpen();

            // The page's own ScrollRect hosts the rows.
            scrollPanel = GetComponent<ScrollRect>();

            ShowCurrentSettings();
        }

        void ShowCurrentSettings()
        {

            // Iterates every declared value, so adding an enum member adds a row.
            foreach (IntegrationSettings.IntegrationType integration in Enum.GetValues(typeof(IntegrationSettings.IntegrationType)))
            {
                var itemGameObject = Instantiate(integrationItemPrefab);
                itemGameObject.transform.SetParent(scrollPanel.content, false);

                var toggle = GetChild<Toggle>(itemGameObject, "IntegrationToggle");
                // Per-row copy captured by that row's listener.
                IntegrationSettings.IntegrationType targetIntegration = integration;
                toggle.onValueChanged.AddListener((bool b) => { ToggleIntegration(targetIntegration, b); });
                // The listener is already attached, so setting isOn here calls SetEnabled with the
                // value just read whenever it differs from the prefab's default toggle state.
                toggle.isOn = IntegrationSettings.IsEnabled(integration);

                var textLabel = GetChild<Text>(toggle.gameObject, "IntegrationText");
                // The label is the enum member's name.
                textLabel.text = Enum.GetName(typeof(IntegrationSettings.IntegrationType), integration);

            }
        }

        void ToggleIntegration(IntegrationSettings.IntegrationType integration, bool state)
        {
            IntegrationSettings.SetEnabled(integration, state);

        }
    }
}
