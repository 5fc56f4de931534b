/*
 * Base MonoBehaviour for admin UI that forwards each Unity message it receives to a protected
 * virtual hook, so subclasses override OnAwake, OnStart and the rest instead of the message
 * methods themselves. It also implements IUpdateHandler, reporting itself updatable only while
 * active and enabled. It also offers a recursive name-and-type child lookup used throughout the
 * admin pages.
 */
using UnityEngine;
using UnityEngine.UI;
using TaldaRio.UI;
using static TaldaRio.UI.UITypes;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public class AdminMenuWidget : MonoBehaviour, IUpdateHandler
    {
        public void Awake()
        {
            OnAwake();
        }

        protected virtual void OnAwake() { }

        public void Start()
        {
            OnStart();
        }

        protected virtual void OnStart() { }

        public void Reset()
        {
            OnReset();
        }

        protected virtual void OnReset() { }

        public void OnDestroy()
        {
            OnDie();
        }

        protected virtual void OnDie() { }

        /// <summary>
        /// OnEditorChanged fires only for edits made outside play mode.
        /// </summary>
        public void OnValidate()
        {
            if (!Application.isPlaying)
                OnEditorChanged();
        }

        protected virtual void OnEditorChanged() { }

        public void OnEnable()
        {
            OnActiveChanged(true);
        }
        
        public void OnDisable()
        {
            OnActiveChanged(false);
        }

        protected virtual void OnActiveChanged(bool enable) { }
        
        public void OnBecameInvisible()
        {
            OnVisibilityChanged(false);
        }

        public void OnBecameVisible()
        {
            OnVisibilityChanged(true);
        }

        protected virtual void OnVisibilityChanged(bool visible) { }

        public void OnApplicationPause(bool pause)
        {
            OnPause(pause);
        }

        protected virtual void OnPause(bool pause) { }

        public bool CanUpdate()
        {
            return isActiveAndEnabled;
        }

        /// <summary>
        /// Fixed order value shared by every widget.
        /// </summary>
        public int GetUpdateOrder()
        {
            return 2147482649;
        }

        public void HandleLateUpdate()
        {
            OnLateUpdate();
        }

        protected virtual void OnLateUpdate() { }


        public void HandleUpdate()
        {
            OnUpdate();
        }

        protected virtual void OnUpdate() { }

        /// <summary>
        /// Searches descendants only, never this object itself.
        /// </summary>
        public T GetChild<T>(string childName, bool onlyActive = false) where T: Component
        {
            return GetChild<T>(gameObject, childName, onlyActive);
        }

        /// <summary>
        /// Depth-first, in child order: each child is tested for both a T component and an exact
        /// name before its own subtree is searched, so the first match in pre-order wins. Returns
        /// null when nothing matches.
        /// </summary>
        public T GetChild<T>(GameObject parent, string childName, bool onlyActive = false) where T : Component
        {
            foreach (Transform child in parent.transform)
            {
                T c = child.GetComponent<T>();
                // A child with the right name but no T component falls through to a search of its
                // subtree.
                if (c && (child.gameObject.name == childName))
                    return c;
                else
                    if (child.gameObject != null)
                    {
                        c = GetChild<T>(child.gameObject, childName, onlyActive);
                        if (c != null)
                            return c;
                    }
            }

            return null;
        }
    }

}
