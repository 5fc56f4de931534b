/*
 * Builds and runs a single persistent admin overlay. A static list of built-in categories is
 * merged at wake-up with categories from project settings and becomes a column of buttons;
 * clicking one spawns that category's prefab into the content panel. Static accessors create the
 * overlay from a resource and keep it across scene loads, and the stored instance doubles as the
 * open/closed flag. OpenCategory closes and destroys the previous page before loading the next and
 * tracks which button to disable. Hiding collapses the main panel to a show button without
 * destroying anything.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio;

namespace TaldaRio
{
    public class AdminMenu : AdminMenuWidget
    {
        /// <summary>
        /// Filled once by the static constructor. These Category objects are shared by every menu
        /// instance, so each new menu writes its own button into them.
        /// </summary>
        private static List<Category> categories = new List<Category>();
        
        [Header("Basic Config")]
        public GameObject CategoryButtonPrefab;

        /// <summary>
        /// Serializable so project settings can list extra categories alongside the built-in ones.
        /// </summary>
        [System.Serializable]
        public class Category: ICopyable<Category>
        {
            public string Title;

            public string PrefabResource;

            public bool AdminOnly = false;

            /// <summary>
            /// Runtime-only link to the button spawned for this category; OpenCategory toggles its
            /// interactable flag to mark the open category.
            /// </summary>
            [System.NonSerialized, HideInInspector]
            public UnityEngine.UI.Button CategoryButton;

            /// <summary>
            /// Admin-only categories get a marker suffix, e.g. Title "Perf" with AdminOnly true
            /// shows as "Perf (A)".
            /// </summary>
            public string GetDisplayTitle()
            {
                return AdminOnly ? string.Format("{0} (A)", Title) : Title;
            }

            /// <summary>
            /// CategoryButton is not carried over, so a copy starts without a button until the menu
            /// assigns one.
            /// </summary>
            public Category GenerateCopy()
            {
                var copy = new Category();
                copy.PrefabResource = PrefabResource.Copy();
                copy.Title = Title.Copy();
                copy.AdminOnly = AdminOnly;
                return copy;
            }

            /// <summary>
            /// Returns a fresh instance of the resource, or logs a warning and returns null when
            /// the resource does not load; callers must handle null.
            /// </summary>
            public GameObject LoadPrefab()
            {
                var prefab = Redirector.LoadResource(PrefabResource);
                if (prefab != null)
                    return (GameObject)Instantiate(prefab);
                else
                {
                    PSLog.W(CommonLogCategories.Core, true)(PSLog.Format(CommonLogCategories.Core, "Failed to load admin category {0} from resource '{1}'", Title, PrefabResource));
                    return null;
                }
            }
        }

        /// <summary>
        /// currentCategory is the open Category entry; currentSpawnedCategory is the component on
        /// its instantiated prefab, used to call OnClose before destroying it.
        /// </summary>
        AdminMenu.Category currentCategory;
        IAdminMenuCategory currentSpawnedCategory;

        /// <summary>
        /// The live overlay. Once its object is destroyed, Unity's overloaded null check makes it
        /// compare as null again, which lets CanOpen succeed.
        /// </summary>
        static AdminMenu instance;

        private UnityEngine.UI.Button closeButton;
        private UnityEngine.UI.Button hideButton;
        private UnityEngine.UI.Button showButton;

        private ScrollRect categoryPanel;
        private RectTransform contentPanel;

        private Text categoryTitle;

        private RectTransform mainPanel;

        private bool isHidden = false;

        /// <summary>
        /// Prefix for per-category preference keys; AdminMenuCategory fills {0} with the category
        /// type name.
        /// </summary>
        public const string ADMIN_PROP_FORMAT = "game.admin.{0}.";
        
        #region INIT
        /// <summary>
        /// Runs once before first use of the class. The add order here is the button order for
        /// built-in categories, which come ahead of settings categories.
        /// </summary>
        static AdminMenu()
        {
            categories.Add(AdminGameMenu.CreateCategory());
            categories.Add(AdminLogMenu.CreateCategory());
            categories.Add(AdminCampaignMenu.CreateCategory());
            categories.Add(AdminRemoteClientMenu.CreateCategory());
            categories.Add(AdminIntegrationsMenu.CreateCategory());
            categories.Add(AdminPerfMenu.CreateCategory());
            categories.Add(PrefsAdminMenu.CreateCategory());
            categories.Add(AdminMatchMenu.CreateCategory());
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            mainPanel = this.GetChild<RectTransform>("MainPanel");

            closeButton = this.GetChild<UnityEngine.UI.Button>("CloseButton");
            closeButton.onClick.AddListener(delegate() { Close(); });

            hideButton = this.GetChild<UnityEngine.UI.Button>("HideButton");
            hideButton.onClick.AddListener(delegate() { Show(false); });

            showButton = this.GetChild<UnityEngine.UI.Button>("ShowButton");
            showButton.onClick.AddListener(delegate() { Show(true); });

            categoryPanel = this.GetChild<ScrollRect>("CategoryPanel");
            contentPanel = this.GetChild<RectTransform>("ContentPanel");
            categoryTitle = this.GetChild<Text>("CategoryTitleText");

            var settings = ProjectSettings.GetInstance().GameSettings.AdminMenuSettings;
            // A new list, so appending settings categories never grows the static list.
            var menuCategories = new List<Category>(categories);
            menuCategories.AddRange(settings.Categories.GenerateListCopy());

            for (int i = 0; i < menuCategories.Count; i++)
            {
                // Declared inside the loop so each click listener captures its own category rather
                // than the last one.
                var category = menuCategories[i];

                // Admin-only categories get no button at all for non-admin players.
                if (!category.AdminOnly || GameClient.Instance.IsPlayerAdmin())
                {
                    var categoryButton = Object.Instantiate(CategoryButtonPrefab).GetComponent<UnityEngine.UI.Button>();
                    categoryButton.transform.SetParent(categoryPanel.content, false);
                    categoryButton.GetComponentInChildren<Text>().text = category.GetDisplayTitle();

                    category.CategoryButton = categoryButton;

                    categoryButton.onClick.AddListener(delegate() {
                        OpenCategory(category);
                    });
                }
            }

            // Show here because it forces certain categories to expand for displaying (e.g Buttons/Inputs) and that messes up when updating the layouts.
            Show(true);
        }

        void OpenCategory(AdminMenu.Category category)
        {
            // Reference comparison; reopening the category that is already open does nothing.
            if (currentCategory != category)
            {
                // The old page gets OnClose before its object is destroyed, so it is gone before
                // the new prefab is parented.
                if (currentSpawnedCategory != null)
                {
                    currentSpawnedCategory.OnClose();
                    Utils.DestroyNow(currentSpawnedCategory.GetGameObject());
                }

                categoryTitle.text = category.Title;

                var spawnedCategory = category.LoadPrefab();
                if (spawnedCategory != null)
                {
                    currentSpawnedCategory = spawnedCategory.GetComponent<IAdminMenuCategory>();
                    // worldPositionStays false keeps the prefab's own layout values relative to
                    // the content panel.
                    currentSpawnedCategory.GetGameObject().transform.SetParent(contentPanel, false);

                    currentSpawnedCategory.OnOpen();
                }

                // Re-enable the previous button and disable the chosen one, so the open category's
                // button cannot be clicked again.
                if (currentCategory != null)
                    currentCategory.CategoryButton.interactable = true;
                category.CategoryButton.interactable = false;
                currentCategory = category;
            }
        }
        #endregion
        
        /// <summary>
        /// Switches between the full panel and the lone show button; isHidden feeds IsShowing and
        /// IsHidden.
        /// </summary>
        void Show(bool show)
        {
            mainPanel.SetActive(show);
            showButton.SetActive(!show);

            isHidden = !show;
        }
        
        #region ACCESSORS
        /// <summary>
        /// Opens the overlay at startup only when the project settings ask for it.
        /// </summary>
        public static void Init()
        {
            if (ProjectSettings.GetInstance().GameSettings.AdminMenuSettings.OpenOnStartup)
                Open();
        }
        
        public static void Open()
        {
            if (CanOpen())
            {
                // Spawns the overlay prefab; its Awake runs OnAwake, which builds the category
                // buttons. DontDestroyOnLoad keeps it through scene changes until Close.
                instance = (Instantiate(Redirector.LoadResource("AdminMenu/AdminMenu")) as GameObject).GetComponent<AdminMenu>();
                DontDestroyOnLoad(instance.gameObject);
            }
        }

        public static void Close()
        {
            if (instance != null)
                Utils.Destroy(instance.gameObject, 0f);
        }

        public static bool CanOpen()
        {
            return instance == null;
        }
        
        /// <summary>
        /// Depends only on admin status, not on whether the menu is already open.
        /// </summary>
        public static bool CanShowMenuButton()
        {
            return GameClient.GetInstance().IsPlayerAdmin();
        }

        public static bool IsOpen()
        {
            return instance != null;
        }

        /// <summary>
        /// IsShowing and IsHidden both return false when no overlay exists, so neither is simply
        /// the negation of the other.
        /// </summary>
        public static bool IsShowing()
        {
            return instance != null && !instance.isHidden;
        }
        
        public static bool IsHidden()
        {
            return instance != null && instance.isHidden;
        }

        void SendKillConnection()
        {
            GameClient.Instance.SendAdminCommand(new GameClient.AdminCommand(GameClient.AdminCommandType.KillConnection));
        }

        void StartAdminServer()
        {
            GameClient.Instance.StartAdminServer();
        }

        void StopAdminServer()
        {
            GameClient.Instance.StopAdminServer();
        }

        bool IsAdminServerActive()
        {
            return GameClient.Instance.IsAdminServerActive();
        }
        #endregion
    }
}
