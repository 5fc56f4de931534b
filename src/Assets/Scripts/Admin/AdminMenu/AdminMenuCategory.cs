/*
 * Generic base for category pages: supplies empty open/close hooks and builds preference keys
 * scoped to the concrete subclass T.
 */
using UnityEngine;

namespace TaldaRio
{
    public abstract class AdminMenuCategory<T>: AdminMenuWidget, IAdminMenuCategory where T : AdminMenuCategory<T>
    {
        /// <summary>
        /// Static per closed generic type, so each subclass caches its own root.
        /// </summary>
        private static string cachedPropRoot = null;

        public virtual void OnOpen() {}

        public virtual void OnClose() {}

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        /// <summary>
        /// E.g. for AdminGameMenu the root is "game.admin.TaldaRio.AdminGameMenu." and key
        /// "hosturl" yields "game.admin.TaldaRio.AdminGameMenu.hosturl".
        /// </summary>
        public static string GetPropKey(string key)
        {
            if (cachedPropRoot == null)
                cachedPropRoot = string.Format(AdminMenu.ADMIN_PROP_FORMAT, typeof(T).ToString());

            return cachedPropRoot + key;
        }
    }

}
