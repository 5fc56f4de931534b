/*
 * Provides base behaviour for popup windows. Each popup takes a sorting depth, opens through a
 * coroutine that can hold it back, puts a fading dim behind itself and closes on back or an
 * outside touch. Static counters track popups that exist and popups counted as open; a stackable
 * popup stays inactive until that open count is zero and no ad is showing. Open runs DoOpen on the
 * GameController, Close runs DoClose, and OnDie undoes the counters and container entry. On close
 * the dim fades out and then sets a flag that OnLateUpdate uses to drop the popup from the open
 * containers.
 */
using UnityEngine;
using System.Collections;
using System;
using static TaldaRio.UI.UITypes;
using TaldaRio.Extensions;

using PSLogCategories = TaldaRio.CommonLogCategories;

namespace TaldaRio
{
	/// <summary>
	/// Base class for popups.
	/// </summary>
	public class Popup : WidgetContainer 
	{
		public delegate void OnPopupDelegate(Popup self);
		
		/// <summary>
		/// Called once the popup has been opened and the other popups are closed.
		/// </summary>
		public OnPopupDelegate OnOpen;

		/// <summary>
		/// Called once the popup intro animation has finished.
		/// </summary>
		public OnPopupDelegate OnIntroFinished;

		/// <summary>
		/// Called when the popup is is closed.
		/// </summary>
		public OnPopupDelegate OnClosed;

		/// <summary>
		/// Called when the popup is destroyed
		/// </summary>
		public OnPopupDelegate OnPreDestroy;

		/// <summary>
		/// A tag that can be used to distinguish between popups of the same type. 
		/// </summary>
		public string Tag;
		
		private tk2dCamera cam;
		public tk2dCamera Cam
		{
			get
			{
				if(cam == null)
				{
					// Looked up by object name on first use and cached.
					cam = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
				}
				return cam;
			}
		}
		
		private bool isClosing;

		public bool IsClosing{ get { return isClosing; } }
        private bool hasDied;
		public bool HasDied
		{
			get { return hasDied; }
		}
		public bool isStackable;
		public bool VerticalPopup;

        /// <summary>
        /// popusVisibleCount counts popups that finished DoOpen with ShouldAddToPopupCount true;
        /// popusCount counts popups that ran OnAwake and have not died.
        /// </summary>
        public static int popusVisibleCount;
        public static int popusCount;

		/// <summary>
		/// Shared sorting depth: each PreInit raises it by 1000, and the popup keeps that value as
		/// defaultZ.
		/// </summary>
		public static int popupZ
		{
			get;
			protected set;
		}

		public GameObject Dim
		{
			get;
			protected set;
		}
				
		/// <summary>
		/// Derived popups can clear this to open and close without a dim.
		/// </summary>
		protected bool applyDim = true;
		private float defaultScale = 1.0f;

		static Popup()
		{
			popupZ = 0;
		}

        public bool Closable = true;

		protected override void OnAwake()
		{
			base.OnAwake();

            popusCount++;

			if(VerticalPopup)
			{
				// Applies only on a 3:4 screen: x and y scale each shrink by 0.13, for example
				// from 1.0 to 0.87, and z is set to 1.
				NumbiesTemporalScaleFix();
			}

			GameController.RegisterUpdateCallback(this, true);
		}

		private void NumbiesTemporalScaleFix()
		{
			if(GameController.Instance.CurrentScene.AspectRatio == ScreenAspectRatio.Ratio3X4)
			{
				Vector3 tempScale = transform.localScale;
				transform.localScale = new Vector3(tempScale.x-0.13f,tempScale.y-0.13f,1);
			}
		}

		/// <summary>
		/// A popup returning false neither holds back stackable popups nor lowers popusVisibleCount
		/// when it dies.
		/// </summary>
		public virtual bool ShouldAddToPopupCount()
		{
			return true;
		}

		public override bool OnBackButtonPressed()
		{
            // Back is ignored while the dim is still fading in, yet the method returns true in
            // every case.
            if (Closable && !isOpening)
            {
                Close();
            }
			
			return true;
		}
		
		public override int GetContainerSortingOrder()
		{
			return defaultZ;
		}
		
		public static void ResetDepth()
		{
			popupZ = 0;
		}
		
		protected virtual NodeAction GetIntoTween()
		{
            // Starts from zero so the elastic tween grows the popup over 0.8 seconds to the scale
            // captured in PreInit.
            transform.localScale = Vector3.zero;
			return new NodeActionScaleTo(0.8f,defaultScale)
            {
                Interpolator = new Interpolator.ElasticOut(0.6f)
            };
		}
		
		public virtual void IntroTween()
		{
			RunAction(GetIntoTween().OnFinish(a => IntroTweenFinished()));
		}
		
		protected virtual void IntroTweenFinished()
		{
			if(OnIntroFinished != null)
			{
				OnIntroFinished(this);
			}
		}
		
		public const float OutroAnimationDuration = 0.4f;
		protected virtual NodeAction GetOutroTween()
		{
            NodeActionScaleTo scaleTo = new NodeActionScaleTo(OutroAnimationDuration, 0)
            {
                Interpolator = new Interpolator.ElasticIn(0.6f)
            };
			return scaleTo;
		}
		
		public virtual void OutroTween()
		{
			var scaleTo = GetOutroTween();
            var invoke = new NodeActionInvoke(() => { if (OnPreDestroy != null) OnPreDestroy(this); });
            var action = new NodeActionInvoke(() => Utils.Destroy(gameObject));
			// If RunAction reports false, OnPreDestroy and destruction happen at once without the
			// animation.
			if(!RunAction(new NodeActionSequence(scaleTo, invoke, action)))
			{
				Debug.Log(String.Format("Popup {0} failed to play outro so we will just destroy it.", name));
				if (OnPreDestroy != null) OnPreDestroy(this);
				Utils.Destroy(gameObject);
			}
		}
		
		public virtual void PreInit()
		{
			// Depth wraps before growing: a popup arriving at 29000 gets 30000, and the next one
			// drops to 0 and then gets 1000.
			if(popupZ >= 30000)
			{
				popupZ -= 30000;
			}
			name = GetType().Name;
			popupZ += 1000;
			defaultZ = popupZ;
			// Only the x scale is stored; it becomes the target of the intro scale tween.
			defaultScale = gameObject.transform.localScale.x;
			UpdateSortingOrder();
		}

        public virtual bool DelayedPreInit()
        {
            return false;
        }

        protected bool isOpening = false;
        private bool addedToPopupCount;
        public virtual void Open()
		{
			if(gameObject != null)
			{
                // A popup whose DelayedPreInit returns true has Open run PreInit itself.
                if (DelayedPreInit())
                {
                    PreInit();
                }

				GameController gc = GameController.Instance;
				if(gc != null)
				{
                    try
                    {
                        gc.StartCoroutine(DoOpen());
                    }
                    catch(Exception pOpenException)
                    {
                        // Only exceptions thrown out of StartCoroutine are caught and logged; the
                        // popup is left as it is.
                        PSLog.F(CommonLogCategories.Popups)(PSLog.Format(CommonLogCategories.Popups, "DoOpen crashed with e: {0}", pOpenException));
                    }
				}
			}
		}

        private IEnumerator DoOpen()
        {
            if (!HasDied && !IsClosing)
            {
                gameObject.GetOrAddComponent<BoxCollider2D>();
                // Rechecked once per frame. The popup stays deactivated while waiting and is
                // reactivated once nothing counted is open and no ad is showing, unless it closed
                // or died first.
                while (!HasDied && !IsClosing && isStackable && (popusVisibleCount > 0 || AdController.Instance.ShowingAd()))
                {
                    PSLog.L(PSLogCategories.PopupsStackable)(PSLog.Format(PSLogCategories.PopupsStackable, "[{0}] We are stackable and waiting for '{1}' popups to close.", name, popusVisibleCount));
                    gameObject.SetActive(false);
                    yield return null;
                }

                if (!HasDied && !IsClosing)
                {
                    if (isStackable) gameObject.SetActive(true);

                    // addedToPopupCount records the increment, so OnDie lowers the counter only
                    // for popups that raised it.
                    if (ShouldAddToPopupCount()) { popusVisibleCount++; addedToPopupCount = true; }

                    if (OnOpen != null)
                    {
                        OnOpen(this);
                    }

                    if (applyDim)
                    {
                        AddDim();
                    }

                    RegisterDelegates();
                    // The popup joins the open containers only after the dim and delegates are set
                    // up, then the containers are re-sorted.
                    openWidgetContainers.Add(this);
                    SortContainers();
                }
            }
        }

		public virtual void Close()
		{
			if (!IsClosing)
			{
				DoClose(false);
			}
        }

		private void DoClose(bool fromDestroy)
		{
			if (!IsClosing)
			{
				GameController gc = GameController.Instance;
				if (gc != null)
				{
					gc.StopCoroutine(DoOpen());
				}
				
				// The flag is set before OnClosed runs, and the handler is cleared afterwards, so
				// OnClosed fires at most once even if Close and OnDie both arrive.
				isClosing = true;

				if (OnClosed != null)
				{
					OnClosed(this);
					OnClosed = null;
				}
			}

			if (!fromDestroy)
			{
				// An inactive popup, such as a stackable one still waiting, is removed from the
				// containers and destroyed at once; an active one only starts the dim fade-out.
				if (!isActiveAndEnabled)
				{
					if (OnPreDestroy != null)
					{
						OnPreDestroy(this);
					}

					if (openWidgetContainers.Remove(this))
					{
						SortContainers();
					}

					Utils.Destroy(gameObject);
				}
				else if (applyDim)
				{
					RemoveDim();
				}
			}

			// Runs on every call, including a repeat after closing has begun.
			UnregisterDelegates();
		}
		
		protected override void OnDie()
		{
            // Both counters are clamped so they do not drop below zero.
            popusCount = Mathf.Max(0,popusCount -= 1);
			hasDied = true;
			base.OnDie();
			DoClose(true);

			if (openWidgetContainers.Remove(this))
			{
				SortContainers();
			}

            if (addedToPopupCount) popusVisibleCount = Mathf.Max(0, popusVisibleCount -= 1);

            // Because && binds before ||, depth and the open count reset either when no popup
            // exists, none is loading and none is open, or when the open count has reached 30.
            if(popusCount == 0 && NumPopupLoading() == 0 && popusVisibleCount == 0 || popusVisibleCount >= 30)
            {
                popupZ = 0;
                popusVisibleCount = 0;
            }

            Resources.UnloadUnusedAssets();
		}
		
		protected virtual bool CheckOutside(Vector2 pos)
		{
			return ! this.GetMaxBounds("DimFade").Contains2D(pos);
		}
		
		protected virtual void AddDim()
		{
            // Stays true until the fade-in below finishes, which blocks back-button and
            // outside-touch closing meanwhile.
            isOpening = true;
			// A 1x1 texture at 1 pixel per unit, scaled to the camera's screen extents, forms the
			// full-screen dark layer. Sorting order defaultZ-1 keeps it one step under the popup.
			Color darkColor = new Color (10.0f / 255.0f, 10.0f / 255.0f, 10.0f / 255.0f, 0.8f);
			Texture2D texColor = new Texture2D (1, 1);
			texColor.SetPixel (0, 0, darkColor);
			texColor.Apply ();
			
			Dim = new GameObject("DimFade");
			Dim.transform.parent = transform;

			SpriteRenderer rendererAux = Dim.AddComponent<SpriteRenderer>();
			Rect rect = new Rect(0, 0, texColor.width, texColor.height);
			Sprite sprite = Sprite.Create(texColor, rect, new Vector2(0.5f, 0.5f) , 1);
			rendererAux.sortingLayerName = gameObject.GetComponent<Renderer>().sortingLayerName;
			rendererAux.sortingOrder = defaultZ-1;
			rendererAux.material.mainTexture = texColor;
			rendererAux.sprite = sprite;

			Color tempColor = rendererAux.color;
			// Alpha starts at zero, and the Node fade-in over OutroAnimationDuration brings it up.
			tempColor.a = 0;
			rendererAux.color = tempColor;
			
			Dim.transform.position = new Vector3(0f,0f,-1f);
			Dim.transform.localScale = new Vector3(Cam.ScreenExtents.width,Cam.ScreenExtents.height,1f);
			
			Node node = Dim.AddComponent<Node>();
			node.RunAction(new NodeActionFadeIn(OutroAnimationDuration).OnFinish(a => isOpening=false));
		}
		
		private void RemoveDim()
		{
			if(Dim == null)
			{
				Debug.LogWarning("Popup has no dim, check dim!");
				return ;
			}
			
			Node node = Dim.GetComponent<Node>();

			// The flag set when the fade-out ends is handled in OnLateUpdate, which removes the
			// popup from the open containers.
			node.RunAction(new NodeActionSequence(new NodeActionFadeOut(OutroAnimationDuration), new NodeActionInvoke(() => removeFromContainersDeferred = true)));
		}

        protected override void OnTouchBegan(InputData input)
        {
            base.OnTouchBegan(input);

            // Marks a touch that started outside the bounds returned by GetMaxBounds with
            // "DimFade".
            if (Closable && !isOpening && CheckOutside(input.TouchPos))
            {
                isOutside = true;
            }
        }

        private bool isOutside;
		protected override void OnTouchEnded(InputData input)
		{
			base.OnTouchEnded(input);

            if (Closable && !isOpening)
            {
                // Closing needs a touch that began outside and also ended outside; a touch ending
                // inside clears the mark.
                if (CheckOutside(input.TouchPos))
                {
                    if (isOutside) Close();
                }
                else
                {
                    isOutside = false;
                }
            }
		}

        private bool removeFromContainersDeferred;
		protected override void OnLateUpdate()
		{
			base.OnLateUpdate();
			
			if(Dim)
			{
                // Dividing by the world scale keeps the dim screen-sized: with extents 20 wide and
                // lossyScale.x 0.5, the local x scale is 40. The check skips the division while
                // the popup is at zero scale, as at the start of the intro.
                if (transform.lossyScale.x > 0 && transform.lossyScale.y > 0)
                {
                    Dim.transform.localScale = new Vector3(Cam.ScreenExtents.width / transform.lossyScale.x, Cam.ScreenExtents.height / transform.lossyScale.y, 1f);
                }
				// Follows the camera in x and y while keeping its own z.
				Dim.transform.position = new Vector3(Cam.transform.position.x,Cam.transform.position.y,Dim.transform.position.z);
			}

            if (removeFromContainersDeferred)
            {
                removeFromContainersDeferred = false;
                if (openWidgetContainers.Remove(this))
                {
                    SortContainers();
                }
            }
		}
		
        /// <summary>
        /// Hooks for derived popups: registration runs when DoOpen finishes, and unregistration at
        /// the end of every DoClose.
        /// </summary>
        protected virtual void RegisterDelegates()
        {
        }

        protected virtual void UnregisterDelegates()
        {
        }
    }
}
