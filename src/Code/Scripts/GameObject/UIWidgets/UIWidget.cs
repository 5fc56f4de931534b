/*
 * Declares two class attributes that carry per-widget settings, and the base widget that binds to
 * data. A widget gets a data provider through SetData, which compares it with the current one.
 * When they differ, SetData moves the registration to the new provider and refreshes the view
 * through UpdateElements. UpdateElements fills the element cache once through CacheUiElements and
 * fills it again only after InvalidateUiElementCache. InstantiateWidget creates a widget from a
 * template that UIWidgetManager loads inside a coroutine run on GameController.
 */
using System;
using UnityEngine;
using TaldaRio.Extensions;
using TaldaRio.Helpers.CrossPlatform;

namespace TaldaRio.UI
{
    /// <summary>
    /// Settings read from a widget type by GetAttribute; the constructor fixes every value, and the
    /// defaults are null, null, false and true.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class UIWidgetAttribute : Attribute
    {
        public UIWidgetAttribute(string uiLib = null,
                                 string folder = null,
                                 bool disconnect = false,
                                 bool placeable = true)
        {
            UILib = uiLib;
            Folder = folder;
            Disconnect = disconnect;
            Placeable = placeable;
        }
        
        public string UILib           { get; private set; }
        public string Folder          { get; private set; }
        public bool Disconnect          { get; private set; }
        public bool Placeable             { get; private set; }

        /// <summary>
        /// Reads the attribute from the given type through Utils.GetAttribute; the generic overload
        /// limits the type to UIWidget subclasses.
        /// </summary>
        public static UIWidgetAttribute GetAttribute(Type t)
        {
            return Utils.GetAttribute<UIWidgetAttribute>(t);
        }
        
        public static UIWidgetAttribute GetAttribute<T>() where T : UIWidget
        {
            return GetAttribute(typeof(T));
        }
    }
    
    /// <summary>
    /// Pool settings for a widget type; both flags default to true, InitialSize and MaxSize default
    /// to -1, and Behavior defaults to PoolBehaviorType.Default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class UIWidgetPooledAttribute : Attribute
    {
        public UIWidgetPooledAttribute(bool cache = true,
                                       bool pool = true,
                                       int initialSize = -1,
                                       int maxSize = -1,
                                       GameObjectPool.PoolBehaviorType behavior = GameObjectPool.PoolBehaviorType.Default)
        {
            Cache = cache;
            Pool = pool;
            InitialSize = initialSize;
            MaxSize = maxSize;
            Behavior = behavior;
        }
        
        public bool Cache        { get; private set; }
        public bool Pool         { get; private set; }
        public int InitialSize	{ get; private set; }
        public int MaxSize		{ get; private set; }
        public GameObjectPool.PoolBehaviorType Behavior     { get; private set; }
        
        public static UIWidgetPooledAttribute GetAttribute(Type t)
        {
            return Utils.GetAttribute<UIWidgetPooledAttribute>(t);
        }
        
        public static UIWidgetPooledAttribute GetAttribute<T>() where T : UIWidget
        {
            return GetAttribute(typeof(T));
        }
    }
    
    public class UIWidget : Widget, UITypes.IUIWidget, UITypes.IDataBinding
    {
        /// <summary>
        /// Reads the same enabled flag that SetEnable writes.
        /// </summary>
        public bool IsEnabled
        {
            get { return enabled; }
        }

        /// <summary>
        /// Set once UpdateElements has run CacheUiElements; InvalidateUiElementCache clears it.
        /// </summary>
        public bool IsUICacheInitialized { get; private set; }

        public UITypes.IDataProvider Provider { get; private set; }

        public void SetEnable(bool enable)
        {
            enabled = enable;
        }

        /// <summary>
        /// Runs LoadTemplate on GameController's coroutine runner. The callback below instantiates
        /// the loaded template, looks up T on the copy and, when a parent is given, appends the
        /// copy to it. onCreated is called even when the copy has no T component, so it may receive
        /// null.
        /// </summary>
        public static void InstantiateWidget<T>(Action<T> onCreated,
                                                Transform parent = null,
                                                string customName = null,
                                                bool async = true) where T : UIWidget
        {
            GameController.Instance.StartCoroutine(UIWidgetManager.Instance
                                                            .LoadTemplate<T>(
                                                                (go) =>
                {
                    var widget = UnityEngine.Object.Instantiate(go).GetComponent<T>();
                    
                    DebugUtils.Assert(widget != null,
                                      "The {0} template does not contain a {0} behaviour!",
                                      typeof(T));

                    if (widget != null &&
                        parent != null)
                    {
                        parent.AppendChild(widget.gameObject);
                    }
                    
                    onCreated(widget);
                                                                },
                                                                customName,
                                                                @async));
        }
        
        /// <summary>
        /// Subclasses that override this should call the base version first, so that their cached
        /// elements exist before they are used.
        /// </summary>
        protected virtual void UpdateElements()
        {
            if (!IsUICacheInitialized)
            {
                CacheUiElements();
                IsUICacheInitialized = true;
            }
        }

        protected virtual void CacheUiElements()
        {
            
        }
        
        /// <summary>
        /// The next UpdateElements call runs CacheUiElements again.
        /// </summary>
        public virtual void InvalidateUiElementCache()
        {
            IsUICacheInitialized = false;
        }

        /// <summary>
        /// Returns true, so SetData rebinds, when the current data or the new provider is not a
        /// DataProvider (null included), when their GetHashCode values differ, or when the new
        /// provider is dirty. For example, passing the same clean provider again returns false, and
        /// SetData does nothing.
        /// </summary>
        protected virtual bool CheckProviderChanged(UITypes.IDataProvider provider)
        {
            var tData = GetData() as UITypes.DataProvider;
            var tProv = provider as UITypes.DataProvider;
            return tData == null || tProv == null ||
                tData.GetHashCode() != tProv.GetHashCode() ||
                tProv.IsDirty();
        }
        
        /// <summary>
        /// Moves the registration from the old provider to the new one; provider must not be null,
        /// because SetDirty and Register are called on it. Clearing the dirty flag here lets
        /// CheckProviderChanged skip a repeated SetData with the same provider.
        /// </summary>
        protected virtual void UpdateProvider(UITypes.IDataProvider provider)
        {
            if (Provider != null)
            {
                Provider.Unregister(this);
            }
            
            Provider = provider;
            Provider.SetDirty(false);
            Provider.Register(this);
        }
        
        protected virtual bool CanUpdateElements()
        {
            return true;
        }

        /// <summary>
        /// Refreshes the elements from the current provider without rebinding, when
        /// CanUpdateElements allows it.
        /// </summary>
        public virtual void Updated()
        {
            if (CanUpdateElements())
            {
                UpdateElements();
            }
        }

        public virtual UITypes.IDataBinding SetData(UITypes.IDataProvider provider)
        {
            if (CheckProviderChanged(provider))
            {
                UpdateProvider(provider);
                
                if (CanUpdateElements())
                {
                    UpdateElements();
                }
            }
            
            // Returns itself so that calls can be chained.
            return this;
        }

        public virtual UITypes.IDataProvider GetData()
        {
            return Provider;
        }
    }
}
