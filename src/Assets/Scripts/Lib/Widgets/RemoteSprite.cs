/*
 * Downloads an image for a remote resource string and shows it as a child SpriteRenderer scaled to
 * this node's original bounds, hiding the node's own tk2d sprite. OnAwake records the world scale
 * and bounds and prepares an optional spinner. SetSprite stamps each request with an incremented
 * counter, shows the spinner and starts the download through DownloadController. Only the callback
 * whose stamp still matches the counter reaches SetSpriteCompleted, which builds or reuses the
 * renderer, copies stencil settings, then scales and sorts it, or calls Clear on failure. Clear
 * and OnDie undo the display and show the original sprite again.
 */
using System;
using TaldaRio.Extensions;
using TaldaRio.UI.Shaders;
using UnityEngine;

namespace TaldaRio
{
    public class RemoteSprite : Node
    {
		#region Properties
		
		[Header("Remote Sprite")]
		public bool HideOriginalSprite = true;
		[Tooltip("If null we will spawn a renderer, if not we will reuse this one.")]
		public Renderer RemoteRenderer;
		public DownloadController.CacheType CacheType = DownloadController.CacheType.ExpireTime;
		/// <summary>
		/// Passed with CacheType to DownloadController; what it means depends on the chosen cache
		/// type.
		/// </summary>
		public object Cachevalue = 3600;
		public bool ScaleToFit;
		
		public bool UniformScale = true;

		public Vector2 ParentScale { private set; get; }
		public Texture RemoteTexture { private set; get; }
		public string Resource { private set; get; }

		/// <summary>
		/// Request counter incremented by each SetSprite call that starts a download, so only the
		/// newest download's result is applied.
		/// </summary>
		private uint nounce;

		/// <summary>
		/// Set in OnDie; any completion after that reports failure without touching the display.
		/// </summary>
		private bool AlreadyDead = false;

		//Spinner
		public ProjectSettings.SpinnerType Spinner;
		public float SpinnerScale = 1;
		private tk2dBaseSprite originalSprite;
		/// <summary>
		/// Fetches the tk2dBaseSprite on this object lazily and caches it.
		/// </summary>
		public tk2dBaseSprite OriginalSprite { 
			get {
				if(originalSprite == null) {
					originalSprite =  GetComponent<tk2dBaseSprite>();
				}
				return originalSprite;
			}
		}
		private Spinner spinner;
		
		/// <summary>
		/// Size of this node's bounds, captured in OnAwake and refreshed by ScaleToSize; it is the
		/// target size for the downloaded image.
		/// </summary>
		private Vector3 initialBounds;


		#endregion

		protected override void OnAwake ()
		{
			base.OnAwake ();
				
			// Skipped outside play mode, so no spinner is spawned when the object wakes at edit
			// time.
			if(Application.isPlaying) {
				//Spinner
				if(Spinner != ProjectSettings.SpinnerType.None) {
					spinner = this.GetChildWidget<Spinner>("Spinner");
				
					// An existing child widget named Spinner is reused; otherwise a prefab is
					// instantiated and drawn one sorting order above this node.
					if(spinner == null) {
						var go = (GameObject) GameObject.Instantiate(ProjectSettings.GetSpinner(Spinner));
						go.name = "Spinner";
						go.transform.parent = transform;
						go.transform.localScale = Vector3.one*SpinnerScale;
						go.transform.localPosition = Vector3.zero;
						spinner = go.GetComponent<Spinner>();
						go.SetSortingLayerRecursively (this.GetSortingLayer ());
						go.SetSortingOrderRecursively (this.GetSortingOrder () + 1);
	
					}
				}
				
				// Captured before any remote renderer is attached, so the scale maths uses this
				// node's own world scale.
				ParentScale = transform.lossyScale;

				initialBounds = this.GetBounds().size;
				
				//Stop it on awake.
				if(spinner != null) {
					spinner.Stop();
					spinner.SetActive(false);
				}
			}
		}
		
		
		protected virtual Renderer SwitchRemoteSprite(Texture texture) {

			// Input that is not a Texture2D yields null, which SetSpriteCompleted treats as an
			// invalid texture.
			var remoteTexture = texture as Texture2D;
			
			if(remoteTexture == null) {
				return null;
			}

			// Passes the current RemoteRenderer in, so an existing renderer can be reused.
			var spriteRenderer = RenderUtils.CreateSpriteFromTexture<SpriteRenderer>(remoteTexture, RemoteRenderer);
			spriteRenderer.transform.parent = transform;
			spriteRenderer.transform.localPosition = Vector3.zero;
			spriteRenderer.transform.localRotation = Quaternion.Euler (0, 0, 0);

			return spriteRenderer;

		}

		
		protected virtual void DownloadSprite(string remoteResource, Action<bool,Texture> onFinished) {
			DownloadController downloadController = GameController.GetInstance().DownloadController;
			
			downloadController.DownloadImage(remoteResource, CacheType, Cachevalue, (bool success, Texture2D texture) => {
				// A failed download and a null texture both end in onFinished(false, null).
				if(success && texture != null) {
					onFinished(true, texture);
				} else {
					Debug.LogWarning(":RemoteSprite: Failed to download sprite");
					onFinished(false, null);
				}
			});
		}

		public virtual void SetSprite(string remoteResource, Action<bool> onFinished = null) {	

			if(String.IsNullOrEmpty(remoteResource)) {
				if(onFinished != null) {
					onFinished(false);
				}
				return;
			}

			//Do not load again
			if(!String.IsNullOrEmpty(Resource) && Resource.EqualsIgnoreCase(remoteResource)) {
				if(onFinished != null) {
					onFinished(true);
				}
				return;
			}

			// The closure captures this stamp. A later SetSprite changes nounce, so this callback
			// is then dropped and the spinner stays on for the newer request.
			nounce++;
			var localNounce = nounce;
						
			Resource = remoteResource;
					
			if(spinner != null) {
				spinner.SetActive(true);
				spinner.Play();
			}

			DownloadSprite(remoteResource, (bool success, Texture texture) => {
				if(nounce == localNounce) {
					SetSpriteCompleted(success,texture,onFinished);
				}
			});
		}

		protected virtual void SetSpriteCompleted(bool success, Texture texture, Action<bool> onFinished = null) {

			if(spinner != null) {
				spinner.Stop();
				spinner.SetActive(false);
			}

			if(AlreadyDead) {
				if(onFinished != null) {
					onFinished(false);
				}
				return;
			}

			if(success) {
				if(RemoteTexture != texture) {
					RemoteTexture = texture;
				}

				RemoteRenderer = SwitchRemoteSprite(texture);

				if(RemoteRenderer != null) {
					//Pass the stencil properties down to the children renderer
					StencilContent stencilContent = GetComponent<StencilContent>();
					// Stencil settings on this node are copied onto the remote renderer so the
					// same masking applies to it.
					if(stencilContent) {
						StencilContent stencilContentClone = RemoteRenderer.GetOrAddComponent<StencilContent>();
						stencilContentClone.GetComponent<CustomShader>().Shader = stencilContent.Shader;
						stencilContentClone.StencilValue = stencilContent.StencilValue;
						stencilContentClone.UpdateCustomParams();
					}

					var localScale = Vector2.one;

					// For example, with initialBounds (2,1), a 400x100 texture and ParentScale
					// (0.01,0.01), remoteSize is (4,1) and localScale is (0.5,1). With
					// UniformScale the larger factor wins, giving (1,1), so the image covers the
					// bounds and overflows in width. With neither flag the scale stays (1,1).
					if(UniformScale || ScaleToFit) {
						var remoteSize = new Vector2(texture.width*ParentScale.x, texture.height*ParentScale.y);
						localScale = new Vector2(initialBounds.x / remoteSize.x, initialBounds.y / remoteSize.y);

						if(UniformScale) {
							var newScale = Mathf.Max(localScale.x, localScale.y);
							localScale = new Vector2(newScale,newScale);
						}
					}

					RemoteRenderer.transform.localScale = localScale;

					//Display on behind of this;
					RemoteRenderer.sortingLayerName = gameObject.GetSortingLayer ();
					RemoteRenderer.sortingOrder = gameObject.GetSortingOrder ();
					RemoteRenderer.SetVisible(true);

					if(onFinished != null) {
						onFinished(true);
					}

					//Hide the original sprite behind
					ConditionalHideOriginal();

				} else {
					
					Debug.LogWarning(":RemoteSprite: Failed to download sprite. Not a valid texture");
					if(onFinished != null) {
						onFinished(false);
					}

					// Clear also resets Resource, so the same resource can be requested again.
					Clear ();

				}
			} else {
				if(onFinished != null) {
					onFinished(false);
				}
				Clear ();

			}
		}

		public void ScaleToSize(Vector2 newSize) {

			// boundsData[1] is used as the sprite's unscaled size: newSize (4,2) with size (2,2)
			// gives scale (2,1), and an axis of zero or less gives scale 0. The bounds are re-read
			// afterwards so that later downloads fit the new size.
			OriginalSprite.scale = new Vector2((this.OriginalSprite.CurrentSprite.boundsData[1].x > 0)? newSize.x/this.OriginalSprite.CurrentSprite.boundsData[1].x : 0, (this.OriginalSprite.CurrentSprite.boundsData[1].y > 0)? newSize.y/this.OriginalSprite.CurrentSprite.boundsData[1].y : 0);
			initialBounds = this.GetBounds().size;
		}

		protected override void OnDie ()
		{
			base.OnDie ();

			// Destroys the renderer's GameObject but leaves unused assets loaded.
			Clear(true,false);

			AlreadyDead = true;
		}

		protected void ConditionalHideOriginal(){
			if(HideOriginalSprite && OriginalSprite != null) {
				OriginalSprite.SetVisible(false);
			}
		}

		public virtual void Clear (bool destroyRenderer = false, bool unloadResources = false)
		{
			if(RemoteRenderer != null) {
				if(destroyRenderer) {
					Utils.Destroy(RemoteRenderer.gameObject,0);
					RemoteRenderer = null;
				} else {
					// Without destroying it, the renderer is kept for reuse, with its texture
					// emptied and the renderer hidden.
					RemoteRenderer.material.mainTexture = null;
					RemoteRenderer.SetVisible(false);
				}
			}

			if(RemoteTexture) {
				RemoteTexture = null;

				if(unloadResources) {
					// Asset unloading happens only when a texture was actually held and the caller
					// asks for it.
					Resources.UnloadUnusedAssets();
				}
			}

			if(HideOriginalSprite && OriginalSprite != null) {
				OriginalSprite.SetVisible(true);
			}

			Resource = null;
		}
		
		public void ClearNounce() {
			nounce = 0;
		}
	}
}
