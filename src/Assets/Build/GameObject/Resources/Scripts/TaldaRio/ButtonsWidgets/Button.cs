using System;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	/// <summary>
	/// Button.
	/// A <see cref="WidgetContainer"/> that can be either pressed or unpressed and plays sounds based
	/// on this action.
	/// </summary>
	public class Button : Widget
	{
		#region Inspector variables

		/// <summary>
		/// Animation to play when touched.
		/// </summary>
		[Header("Button: Event animations")]
		public AnimationClip					pressedAnimation;

		/// <summary>
		/// Animation to play when released.
		/// </summary>
		public AnimationClip					releasedAnimation;

		/// <summary>
		/// The stationary animation.
		/// </summary>
		public AnimationClip					stationaryAnimation;

		/// <summary>
		/// The awake animation.
		/// </summary>
		public AnimationClip					awakeAnimation;

		/// <summary>
		/// An optional prefab for a particle system that plays on touch up.
		/// </summary>
		public GameObject						particlePrefab;

		/// <summary>
		/// The particle to emit.
		/// </summary>
		protected GameObject					particleToEmit;

		/// <summary>
		/// The animation component. This should be added automatically if an animation is
		/// declared in the inspector.
		/// </summary>
		private Animation						anim;

		/// <summary>
		/// The on begin touch function will be called when touch begans.
		/// </summary>
		public OnBeginTouchDelegate				OnBeginTouch;
		/// <summary>
		/// The on touched function will be called when touch ends.
		/// </summary>
		public OnTouchedDelegate				OnTouched;


		/// <summary>
		/// The block time.
		/// </summary>
		public float							BlockTime = 1f;


		/// <summary>
		/// The block input.
		/// </summary>
		[Header("Button: BlockInput")]
		public bool								BlockInput = false;

		/// <summary>
		/// The initial lable position.
		/// </summary>
		private Vector3							initialLablePosition;

		#region Scale on touch

		/// <summary>
		/// Determines whether this instance will automatically scale when pressed/released.
		/// </summary>
		[Header("Button: ScaleOnTouch")]
		public bool								ScaleOnTouch = true;

		/// <summary>
		/// Indicates if only the sprite should be scaled
		/// </summary>
		public bool 							ScaleSpriteOnly = false;

		#endregion

        #region Sprite names

        /// <summary>
        /// The name of the sprite to use when Enabled.
        /// </summary>
        [Header("Button: Sprite Names")]
		public string							EnabledSprite = string.Empty;

		/// <summary>
		/// The name of the sprite to use when Disabled.
		/// </summary>
		public string							DisabledSprite = string.Empty;

		/// <summary>
		/// The normal sprite for this button.
		/// </summary>
		protected string 						spriteNormal;

		/// <summary>
		/// The disabled sprite for this button.
		/// </summary>
		protected string 						spriteDisabled;

        #endregion

        #region Shader details

        /// <summary>
        /// This option should rarely be used, as preset behavior are usually determined by the
        /// individual implementations of Button.
        /// </summary>
        [Header("Button: ShaderPresets")]
		public bool								UsePreset = false;

		/// <summary>
		/// The custom shader.
		/// </summary>
		protected CustomShader					customShader;

		/// <summary>
		/// Controls the appearance of this button given its current state.
		/// </summary>
		public ShaderPreset						CurrentPreset = null;

		/// <summary>
		/// The normal.
		/// </summary>
		public ShaderPreset						NormalPreset = null;

		/// <summary>
		/// The disabled.
		/// </summary>
		public ShaderPreset						DisabledPreset = null;

		/// <summary>
		/// The selected.
		/// </summary>
		public ShaderPreset						SelectedPreset = null;

		/// <summary>
		/// Attach a new preset here for this implementation of Button.
		/// </summary>
		public ShaderPreset 					ExtraPreset = null;

		/// <summary>
		/// The collection.
		/// </summary>
		private tk2dSpriteCollectionData		collection;
	
	#endregion

		#endregion


		#region Default properties


		/// <summary>
		/// The sprite to display with this button.
		/// </summary>
		public tk2dBaseSprite					CurrentSprite { get; protected set; }

		/// <summary>
		/// The button label.
		/// </summary>
		public tk2dTextMesh						ButtonLabel { get; protected set; }

		/// <summary>
		/// The price panel.
		/// </summary>
		public Transform						PricePanel { get; private set;}

		/// <summary>
		/// The price sprite.
		/// </summary>
		public tk2dSprite						PriceSprite { get; protected set;}

		/// <summary>
		/// The price label.
		/// </summary>
		public tk2dTextMesh						PriceLabel { get; protected set;}

		/// <summary>
		/// If the price is being shown
		/// </summary>
		public bool 							HasPrice { get; protected set; } = false;

			/// <summary>
		/// Is this button currently pressed?
		/// </summary>
		public bool								Selected { get; protected set; } = false;

		/// <summary>
		/// Is this button currently disabled?
		/// </summary>
		public bool								Disabled { get; protected set; } = false;

		/// <summary>
		/// The remote sprite used by this button.
		/// </summary>
		public RemoteSprite						RemoteSprite { get; protected set; }


		#endregion


		#region WidgetContainer


		public static string					ClickSoundPath = "btn-click";


		protected override void OnAwake()
		{
			base.OnAwake();

			ConditionalInitCustomShader();
			Selected = false;
			Disabled = false;

			// Grab the sprite on this widget
			CurrentSprite = gameObject.GetComponent<tk2dBaseSprite>();

			// Grab a the button label (a child of this widget)
			ButtonLabel = GetChildLabel("Label");
			initialLablePosition = ButtonLabel == null ? Vector3.zero : ButtonLabel.transform.localPosition;
			// Grab the price sprite
			PricePanel = GetChildTransform("PricePanel");
			if (PricePanel != null)
			{
				PriceSprite = GetChildWidget<tk2dSprite>("SpritePrice", PricePanel );
				PriceLabel = GetChildWidget<tk2dTextMesh>("LabelPrice", PricePanel );
			}

			UpdateSpriteCollection();
			SetAnimations();
			SetParticle();
		}

		public virtual RemoteSprite AddRemoteSprite(string spriteResource, DownloadController.CacheType cacheType = DownloadController.CacheType.VersionMem, ProjectSettings.SpinnerType spinner = ProjectSettings.SpinnerType.Default)
		{
			RemoteSprite = gameObject.GetOrAddComponent<RemoteSprite>();
			RemoteSprite.Spinner = spinner;
			RemoteSprite.CacheType = cacheType;
			ContainsEvenIfNotVisible = true;
			spriteNormal = string.Format("{0}/{1}", spriteResource, "normal");
			spriteDisabled = string.Format("{0}/{1}", spriteResource, "disabled");
			return RemoteSprite;
		}

		protected virtual void UpdateSpriteCollection()
		{
			if ( CurrentSprite != null )
			{
                try
                {
                    if(CurrentSprite.CurrentSprite != null) { spriteNormal = CurrentSprite.CurrentSprite.name; }
					spriteDisabled = spriteNormal + "-disabled";
					collection = CurrentSprite.Collection;
                }
                catch(Exception e)
                {
                    Debug.LogErrorFormat("Failed to update sprite collection: {0}", e);
                    Debug.LogException(e);
                }
			}
		}

		protected override void OnStart()
		{
			base.OnStart();
			UpdateState();

			if ( anim != null && awakeAnimation != null )
			{
				PlayAnimation(awakeAnimation);
			}
		}

		/// <summary>
		/// Conditional initialization of a CustomShader. This method first checks if this button
		/// is flagged as wanting to use a preset and tries to initialize from that. If it isn't,
		/// then no shader will be created.
		/// It's important to only instantiate a custom shader if one is required, as shaders
		/// can sometimes cause issues with object batching.
		/// </summary>
		protected void ConditionalInitCustomShader()
		{
			if ( UsePreset )
			{
				customShader = gameObject.GetOrAddComponent<CustomShader>();
				if (DisabledPreset == null)
				{
					DisabledPreset = ShaderPreset.LoadOrNull("Buttons/DisabledRound");
				}
			}
		}

		#region Animations

		/// <summary>
		/// Load animations from the inspector. Animations are hooked up to GameObjects by the artists.
		/// Whilst this is the current implementation, the desired setup involves filling out all
		/// the sprite names on a sprite collection, and only specifying the ID of this collection
		/// on the button. If this is subsequently done, then this method should be altered to use
		/// the button's sprite name to identify the animations. 
		/// </summary>
		private void SetAnimations()
		{
			if ( pressedAnimation != null ||
				releasedAnimation != null ||
				stationaryAnimation != null ||
				awakeAnimation != null )
            {
                anim = gameObject.GetOrAddComponent<Animation>();
                anim.playAutomatically = false;
			}

			if ( pressedAnimation != null )
			{
				anim.AddClip(pressedAnimation, pressedAnimation.name);
			}
			if ( stationaryAnimation != null )
			{
				anim.AddClip(stationaryAnimation, stationaryAnimation.name);
			}
			if ( releasedAnimation != null )
			{
				anim.AddClip(releasedAnimation, releasedAnimation.name);
			}
			if ( awakeAnimation != null )
			{
				anim.AddClip(awakeAnimation, awakeAnimation.name);
			}
		}

		protected virtual void SetParticle()
		{
			if ( particlePrefab != null )
			{
				particleToEmit = Instantiate(particlePrefab, transform.localPosition, Quaternion.identity) as GameObject;
				particleToEmit.transform.SetParent(transform);
				particleToEmit.transform.position = Vector3.zero;
				particleToEmit.transform.localPosition = Vector3.zero;
				Renderer r = particleToEmit.GetComponent<ParticleSystem>().GetComponent<Renderer>();
				r.sortingLayerName = this.GetSortingLayer();
				r.sortingOrder = this.GetSortingOrder() + 1;
				particleToEmit.SetActive(false);
			}
		}

		private void PlayAnimation(AnimationClip clip)
		{
			if ( clip != null )
			{
				anim.Stop();
				anim.Play(clip.name);
				if ( clip == pressedAnimation && stationaryAnimation != null )
				{
					anim.PlayQueued(stationaryAnimation.name);
				}
			}
		}


		#endregion

		#endregion


		#region Scrollbar
		#endregion

		#region InputResponder

		public override bool ContainsPoint(Vector2 point)
		{
			return !Disabled && base.ContainsPoint(point);
		}

		#endregion

		#region Touch Delegates


		public override void OnTouchBegan(UI.UITypes.InputData input)
		{
			if ( !Selected && !Disabled )
			{
				base.OnTouchBegan(input);

				BreakInputChain();

				if ( pressedAnimation != null )
				{
					PlayAnimation(pressedAnimation);
				}
				else
				{
					ScaleUp();
				}

				if ( particleToEmit != null )
				{
					particleToEmit.SetActive(false);
				}


				Selected = true;

				if ( OnBeginTouch != null )
				{
					OnBeginTouch(this);
				}
			}
		}


		public override void OnTouchMoved(UI.UITypes.InputData input)
		{
			if ( Selected && !Disabled )
			{
				base.OnTouchMoved(input);
				// Scale the button back to its initial size
				ScaleDown();
				// We have been unselected
				Selected = false;
			}
		}

		/// <summary>
		/// A method to trigger the touch ended delegate, since this event often wants to be
		/// triggered from the bowels of other widgets.
		/// </summary>
		protected virtual void NotifyTouched()
		{
			if ( OnTouched != null )
			{
				OnTouched(this);
			}
		}

		/// <summary>
		/// Determines whether this instance can actually receive a touch.
		/// Buttons emit no touch delegates when they are not selected or are disabled.
		/// </summary>
		/// <returns><c>true</c> if this instance can touch ended; otherwise, <c>false</c>.</returns>
		protected virtual bool CanTouchEnded()
		{
			return Selected && !Disabled;
		}


		public override void OnTouchEnded(UI.UITypes.InputData input)
		{
			if ( CanTouchEnded() )
			{
				base.OnTouchEnded(input);

				// Scale back the button
				ScaleDown();

				if ( particleToEmit != null )
				{
					particleToEmit.SetActive(true);
				}

				// We have been unselected
				Selected = false;
				// Notify touch delegates
				NotifyTouched();
				// Make some noise!
				SoundOnClick();

				if ( BlockInput )
				{
					GameController.GetCurrentScene().BlockInput(BlockTime);
				}
			}
		}

		protected virtual void SoundOnClick()
		{
			if(gameClient.Shouter != null)
			{
				gameClient.Shouter.Shout(CommonShouterKeys.ButtonClick);
			}
			else
			{
				AudioManager.Instance.PlaySound(ClickSoundPath, true);
			}
		}

		public virtual void UnTouch()
		{
			if ( !Disabled )
            {
                ScaleDown();
                Selected = false;
			}
		}

		#endregion

		#region Scaling

		protected virtual GameObject GetScaleGameObject()
		{
			return gameObject;
		}

		protected virtual Vector2 GetDefaultScale()
		{
			return DefaultScale;
		}

		protected virtual void ScaleUp()
		{
			if ( pressedAnimation != null )
			{
				PlayAnimation(pressedAnimation);
			}
			else if ( ScaleOnTouch )
			{
				RunAction(
					new NodeActionScaleTo(0.1f, 1.1f * GetDefaultScale().x, ScaleSpriteOnly)
						.OnFinish(x =>
						{
							if ( stationaryAnimation != null )
							{
								PlayAnimation(stationaryAnimation);
							}
						}),
					GetScaleGameObject());
			}
		}

		protected virtual void ScaleDown()
		{
			if ( pressedAnimation != null && releasedAnimation != null )
			{
				PlayAnimation(releasedAnimation);
			}
			else if ( ScaleOnTouch )
			{
				RunAction(
					new NodeActionScaleTo(0.1f, 1f * GetDefaultScale().x, ScaleSpriteOnly)
						.OnFinish(x =>
						{
							if ( stationaryAnimation != null )
							{
								anim.Stop();
							}
						}),
					GetScaleGameObject());
			}
		}

		#endregion

		#region Button

		/// <summary>
		/// Updates the preset for this sprite.
		/// </summary>
		public virtual void UpdatePreset()
		{
			ConditionalInitCustomShader();
			ShaderPreset shaderPreset = Disabled 	?
										DisabledPreset :
										(Selected 		?
										SelectedPreset :
										NormalPreset);

			if ( shaderPreset != null )
			{
				customShader.SetPreset(shaderPreset);
			}
		}

		/// <summary>
		/// Updates the state of the button. This will set the button sprite name based on whether
		/// the button is enabled or disabled.
		/// </summary>
		public virtual void UpdateState()
		{
			// Set the sprite again
			SetSprite(Disabled ? spriteDisabled : spriteNormal);

			if ( UsePreset )
			{
				UpdatePreset();
			}
		}

		/// <summary>
		/// Sets the sprite of the button. If the given sprite is not in the collection, the
		/// normal sprite is used instead.
		/// </summary>
		/// <param name="spriteName">The name of the sprite to display.</param>
		public virtual void SetSprite(string spriteName)
		{
			if (RemoteSprite)
			{
				RemoteSprite.SetSprite(Utils.CombinePaths("graphicsResources/mobile", spriteName));
			}
			else
			{
				if ( collection == null && CurrentSprite != null )
                {
                    UpdateSpriteCollection();
                }
                if ( CurrentSprite != null && collection != null && collection.GetSpriteIdByName(spriteName) != -1 )
                {
                    CurrentSprite.SetSprite(collection, spriteName);
                }
                else if ( CurrentSprite != null && collection != null && collection.GetSpriteIdByName(spriteNormal) != -1 )
                {
                    CurrentSprite.SetSprite(collection, spriteNormal);
                }
            }
		}

		/// <summary>
		/// Sets the button label.
		/// </summary>
		/// <param name="text">The text to display on the label.</param>
		public void SetLabel(string text)
		{
			if ( ButtonLabel != null )
			{
				ButtonLabel.text = text;
			}
		}

		/// <summary>
		/// Sets the price.
		/// You can use this method to automatically update the price panel to display
		/// the given price.
		/// </summary>
		/// <param name="price">The currency type and amount to display.</param>
		public void SetPrice(Pair<CurrencyType, long> price)
		{
			if(price != null)
			{
				SetPrice(price.First, price.Second);
			}
			else
			{
				SetPrice(CurrencyType.Coins, (long?)null);
			}
		}

		/// <summary>
		/// Sets the price.
		/// You can use this method to automatically update the price panel to display
		/// the given price.
		/// </summary>
		/// <param name="currency">The currency type.</param>
		/// <param name="amount">Amount.</param>
		public void SetPrice(CurrencyType currency, int? amount)
		{
			SetPrice(currency, amount == null ? (long?)null : (long)amount.Value);
		}

		/// <summary>
		/// Sets the price.
		/// You can use this method to automatically update the price panel to display
		/// the given price.
		/// </summary>
		/// <param name="currency">The currency type.</param>
		/// <param name="amount">Amount.</param>
		public void SetPrice(CurrencyType currency, long? amount)
		{
			if ( amount != null && (PriceLabel != null || PriceSprite != null) )
			{
				if(PriceLabel)
					{
						long amountDisplay = (long)(amount == null ? 0 : amount);
						if(currency == CurrencyType.Points)
							PriceLabel.text = string.Format("{0} {1}", amountDisplay.ToStringLocale(), currency.ToStringLocale(amountDisplay == 1) );
						else
							PriceLabel.text = amountDisplay.ToStringLocale();

				}

				if(PriceSprite)
				{
					PriceSprite.SetSprite(currency == CurrencyType.Coins ? "coin" : "credits");
					PriceSprite.SetActive(currency != CurrencyType.Points);
					
				}

				ShowPrice(true);
			}
			else
			{
				ShowPrice(false);
			}
		}

		/// <summary>
		/// Sets the price.
		/// You can use this method to automatically update the price panel to diplay
		/// the given price.
		/// </summary>
		/// <param name="currency">The currency type, used to find price in bynd the pricing item.</param>
		/// <param name="item">The Item to bind the price from</param>
		public void SetPrice(CurrencyType currency, Item item)
		{
			if(item == null)
				SetPrice(currency, (long?)null);
			else
				SetPrice(item.GetBestCurrency(currency));
		}

		/// <summary>
		/// Shows the price.
		/// Shows or hides the price panel and moves the label to make room for it.
		/// </summary>
		public void ShowPrice( bool show )
		{
			if ( PricePanel )
			{
				PricePanel.SetActive(show);
				if(show)
				{
					GridLayout gridLayout = PricePanel.GetComponent<GridLayout>();
					gridLayout.Map(l => {
						l.LayoutLater();
					});
				}
			}

			if(ButtonLabel)
			{
				ButtonLabel.transform.localPosition = show ? initialLablePosition : Vector3.zero;
			}

			HasPrice = show;
		}

		/// <summary>
		/// Disable this button.
		/// Disabling puts the button in the disabled state and sets
		/// the state to the named disabled state.
		/// </summary>
		public void Disable()
		{
			Disabled = true;
			UpdateState();

			if ( !DisabledSprite.Equals(string.Empty) && DisabledPreset == null )
			{
				SetSprite(DisabledSprite);
			}
		}

		/// <summary>
		/// Enable this button.
		/// Enabling puts the button back in the enabled state
		/// and sets the state to the named enable state.
		/// </summary>
		public void Enable()
		{
			Disabled = false;
			UpdateState();

			if ( !EnabledSprite.Equals(string.Empty) && NormalPreset == null )
			{
				SetSprite(EnabledSprite);
			}
		}

		/// <summary>
		/// Enable a button based on a boolean state
		/// </summary>
		/// <param name="enable">If set to <c>true</c> enable. Otherwise disable</param>
		public virtual void Enable(bool enable)
		{
			if ( enable )
			{
				Enable();
			}
			else
			{
				Disable();
			}
		}

		/// <summary>
		/// Update the sprites that relate to the sprite on this button.
		/// </summary>
		/// <param name="spriteName">The new name.</param>
		/// <param name="collection">The new collection.</param>
		public virtual void UpdateSprite(string spriteName, tk2dSpriteCollectionData collection = null)
		{
			if ( collection != null )
			{
				this.collection = collection;
			}

			spriteNormal = spriteName;
			spriteDisabled = spriteNormal + "-disabled";

			UpdateState();
		}

		#endregion

		/// <summary>
		/// The select method to emit when a button is pressed.
		/// </summary>
		/// <param name="button">Button.</param>
		public delegate void 	OnBeginTouchDelegate(Button button);

		/// <summary>
		/// The select method to emit when a button is selected.
		/// </summary>
		/// <param name="button">Button.</param>
		public delegate void 	OnTouchedDelegate(Button button);

	}
}
