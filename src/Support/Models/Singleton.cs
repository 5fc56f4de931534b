/*
 * Gives each derived type T one lazily created shared instance, with the flag type T2 choosing
 * which update callbacks that instance registers with GameController. The first read of Instance
 * builds T by reflection and runs Initialize, which checks the feature interfaces on T2 and
 * registers for update, late update, both or neither. InitializeStatic forces creation and runs
 * Initialize again if the instance already existed.
 */
using System;

using TaldaRio.Helpers.CrossPlatform;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public abstract class SingletonFlag
    {
        public interface IFeatureUpdate { }
        public interface IFeatureLateUpdate { }
    }

    public class SingletonNoFeatures : SingletonFlag
    {
    }

    public class SingletonFeaturesUpdate : SingletonFlag, SingletonFlag.IFeatureUpdate
    {
    }

    public class SingletonFeaturesLateUpdate : SingletonFlag, SingletonFlag.IFeatureLateUpdate
    {
    }

    public class SingletonFeaturesAllUpdates : SingletonFlag, SingletonFlag.IFeatureUpdate, SingletonFlag.IFeatureLateUpdate
    {
    }

    public class SingletonDefault<T> : Singleton<T, SingletonNoFeatures>
        where T : Singleton<T, SingletonNoFeatures>
    {
    }

    public abstract class Singleton<T, T2> : TaldaRio.UI.UITypes.IUpdateHandler
                    where T : Singleton<T, T2>
                    where T2 : SingletonFlag
    {
        #region Public Fields
        public static bool NeedsInit = false;
        #endregion
        #region Protected Properties
        private static T instance = null;
        public static T Instance
        {
            get
            {
                // The instance is created and initialized on first access only; later reads return
                // the stored object.
                if (instance == null)  
                {
                    // T is built by reflection rather than by a direct constructor call, which is
                    // why the constructor can stay protected.
                    instance = Activator.CreateInstance<T>();
                    instance.Initialize();
                }
                return instance;
            }
        }
        #endregion
        #region Protected Methods
        protected Singleton()
        { }

        public static T GetInstance()
        {
            return Instance;
        }

        public static void InitializeStatic()
        {
            // Checked before reading Instance, because that read creates and initializes a missing
            // instance on its own.
            bool existed = Singleton<T, T2>.instance != null;
            T instance = Instance;
            // A new instance was already initialized by the getter, so only an existing one gets
            // Initialize a second time here.
            if (existed) instance.Initialize();
        }

        /// <summary>
        /// Overrides can add setup but should call this base version, or the update registrations
        /// are skipped.
        /// </summary>
        protected virtual void Initialize()
        {
            if (NeedsUpdate())
            {
                GameController.RegisterUpdateCallback(this);
            }

            if (NeedsLateUpdate())
            {
                // The true argument is what separates this late update registration from the one
                // above.
                GameController.RegisterUpdateCallback(this, true);
            }
        }
        #endregion
        #region Features Helpers
        private static bool NeedsUpdate()
        {
            // T2 is only compared as a type and is never instantiated.
            return typeof(SingletonFlag.IFeatureUpdate).IsAssignableFromX(typeof(T2));
        }

        private static bool NeedsLateUpdate()
        {
            return typeof(SingletonFlag.IFeatureLateUpdate).IsAssignableFromX(typeof(T2));
        }
        #endregion
        #region Unity Mono Methods
        public virtual void HandleUpdate()
        {
        }

        public virtual void HandleLateUpdate()
        {
        }

        /// <summary>
        /// Default order and update gate; subclasses override these to change when or whether their
        /// handlers run.
        /// </summary>
        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return true;
        }
        #endregion
    }
}
