/*
 * Category page that lists memory information as text rows. RefreshResourceList asks DebugUtils
 * for loaded textures and audio clips grouped by type. For each group it writes a bold header with
 * the total size and count, then the group's entries in chunks of up to MAX_LINES lines per row.
 * The configured available resources are listed the same way. SpawnItem instantiates each row into
 * the page's scroll content.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI;
using System;

namespace TaldaRio
{
    public class AdminPerfMenu: AdminMenuCategory<AdminPerfMenu>
    {
        public const string MENU_TITLE = "Performance";
        public const string MENU_PREFAB = "AdminMenu/Menus/AdminPerfMenu";
        public const int MAX_LINES = 100;
        /// <summary>
        /// For each group, First is the resource list, Second its total size and Third the type;
        /// replaced on each refresh.
        /// </summary>
        static List<Tuple3<List<DebugUtils.ResourceObject>, int, Type>> resourceMap = null;
        /// <summary>
        /// The asset types whose loaded instances are listed.
        /// </summary>
        static List<Type> typeList = new List<Type>() { typeof(Texture2D), typeof(AudioClip) };
        public GameObject ResourceItemPrefab;
        private UnityEngine.UI.ScrollRect scrollPanel;

        public AdminPerfMenu() : base()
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

            scrollPanel = GetComponent<UnityEngine.UI.ScrollRect>() as UnityEngine.UI.ScrollRect;

            RefreshResourceList();
        }

        public void RefreshResourceList()
        {
            resourceMap = DebugUtils.GetLoadedResources(typeList);

            StringBuilder stringBuilder = null;
            foreach (var resourceList in resourceMap)
            {
                SpawnItem(string.Format("{0} Size:{1} Count:{2}", resourceList.Third, resourceList.Second.ToHumanReadableSize(), resourceList.First.Count), true);

                stringBuilder = new StringBuilder();
                // Entries are walked from last to first, so they appear in reverse index order.
                for(int i = resourceList.First.Count-1; i >= 0 ; i--)
                {
                    stringBuilder.AppendLineFormat(string.Format(" - {0} info: {1}, Size:{2}", resourceList.First[i].Name, resourceList.First[i].ResourceInfo, resourceList.First[i].HumanReadableSize));
                
                    // A row is flushed whenever i reaches a multiple of MAX_LINES; e.g. 250
                    // entries give rows of 50 (249 to 200), 100 (199 to 100) and 100 (99 to 0).
                    if(i % MAX_LINES == 0 || i  == 0)
                    {    
                        SpawnItem(stringBuilder.ToString());
                        stringBuilder = new StringBuilder();
                    }
                }
            }
            var resourceSettings = ProjectSettings.GetInstance().GameSettings.ResourceSettings;

            SpawnItem(string.Format("Resources Count:{0}", resourceSettings.AvailableResources.Count), true);
            stringBuilder = new StringBuilder();
            for (int i = resourceSettings.AvailableResources.Count - 1; i >= 0; i--)
            {
                stringBuilder.AppendLineFormat(string.Format(" - {0}", resourceSettings.AvailableResources[i]));

                if (i % MAX_LINES == 0 || i == 0)
                {
                    SpawnItem(stringBuilder.ToString());
                    stringBuilder = new StringBuilder();
                }
            }
            SpawnItem(stringBuilder.ToString());

        }

        /// <summary>
        /// Bold is used for group headers and normal style for entry chunks.
        /// </summary>
        UnityEngine.UI.Text SpawnItem(string text, bool bold = false)
        {
            var item = Instantiate(ResourceItemPrefab).GetComponent<UnityEngine.UI.Text>();
            item.transform.SetParent(scrollPanel.content, false);
            item.text = text;

            item.fontStyle = bold ? UnityEngine.FontStyle.Bold : UnityEngine.FontStyle.Normal;

            return item;
        }

    }
}
