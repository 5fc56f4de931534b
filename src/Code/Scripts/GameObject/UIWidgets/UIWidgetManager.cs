/*
 * Loads UI widget prefabs from resources by type, with per-type caching and pool setup driven by
 * attributes on the widget type. LoadTemplate is a coroutine that reads the type's
 * UIWidgetAttribute folder and returns a cached prefab when the pooled attribute allows it.
 * Otherwise it loads the prefab through Redirector, then records it in the cache and initialises a
 * GameObjectPool as configured. Each exit path hands its result, or null on failure, to onLoaded
 * exactly once.
 */
using UnityEngine;
using System; 
using System.Collections;

namespace TaldaRio.UI
{
    public class UIWidgetManager : PersistentSingleton<UIWidgetManager, ReuseGameObject>
    {
        public const string TEMPLATE_FOLDER = "Templates";

        private System.Collections.Generic.Dictionary<Type, GameObject> templateCache =
            new System.Collections.Generic.Dictionary<Type, GameObject>();

        /// <summary>
        /// Nothing runs until the returned enumerator is iterated, for instance by StartCoroutine,
        /// even with async false; the synchronous path then finishes within the first MoveNext.
        /// </summary>
        public IEnumerator LoadTemplate(Type t, Action<GameObject> onLoaded, string customName = null, bool async = true)
        {
            UIWidgetAttribute attrib = UIWidgetAttribute.GetAttribute(t);

            if (attrib == null ||
                string.IsNullOrEmpty(attrib.Folder))
            {
                Debug.LogError(":UIWidgetManager: Can not load a UIWidget that does not have a UIWidgetAttribute or no prefab set.");
                onLoaded(null);
                yield break;
            }
            
            var pooledAttrib = UIWidgetPooledAttribute.GetAttribute(t);
            
            // The cache is consulted only for types whose pooled attribute enables Cache; other
            // types load the resource on every call.
            if (pooledAttrib != null &&
                pooledAttrib.Cache &&
                templateCache.ContainsKey(t))
            {
                onLoaded(templateCache[t]);
                yield break;
            }
            
            // The path joins the template folder, the attribute folder and customName, falling
            // back to the type's Name when customName is null or empty.
            string path = Utils.CombinePaths(TEMPLATE_FOLDER,
                                             attrib.Folder,
                                             !string.IsNullOrEmpty(customName) ? customName : t.Name);
            GameObject widget = null;
            
            if (async)
            {
				ResourceRequest request = Redirector.LoadResourceAsync(path);
                yield return request;
                
                widget = request.asset as GameObject;
            }
            else
            {
                widget = Redirector.LoadResource(path) as GameObject;
            }
            
            if (widget == null)
            {
                Debug.LogError(string.Format(":UIWidgetManager: Invalid path for UIWidget template prefab {0}", path));
                onLoaded(null);
                yield break;
            }
            
            if (pooledAttrib != null)
            {
                if (pooledAttrib.Cache)
                {
                    templateCache[t] = widget;
                }
                
                // Pool setup runs on every load that is not served from the cache, so a type with
                // Pool but no Cache reaches InitPool again on each call.
                if (pooledAttrib.Pool)
                {
                    GameObjectPool.Instance.InitPool(widget, new GameObjectPool.PoolConfig(
                        pooledAttrib.InitialSize,
                        pooledAttrib.MaxSize,
                        pooledAttrib.Behavior));
                }
            }
            
            onLoaded(widget);
        }

        /// <summary>
        /// Only builds the enumerator for typeof(T); the caller still has to run it.
        /// </summary>
        public IEnumerator LoadTemplate<T>(Action<GameObject> onLoaded,
                                           string customName = null,
                                           bool async = true) where T : UIWidget
        {
            return LoadTemplate(typeof(T), onLoaded, customName, async);
        }
    }
}
