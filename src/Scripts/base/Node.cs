/*
 * Base MonoBehaviour for game objects. It turns Unity lifecycle messages into virtual hooks, each
 * followed by a public post-callback. It keeps a list of NodeActions that UpdateActions advances
 * by Slomo-scaled time, registering the node with the current Scene through AddNode while actions
 * run and removing it when none remain. It also finds components by name in the scene or under a
 * parent, downloads images onto quad meshes, and loads popups from Resources in a coroutine.
 * Statics shared by every Node are the Slomo multiplier, the download counter, and the list of
 * pending popup load tags that IsPopupOpen, ClosePopup and LoadPopupAsync read and edit. OnDestroy
 * stops actions before OnDie clears server listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TaldaRio.Extensions;
using static TaldaRio.UI.UITypes;

namespace TaldaRio
{
	/// <summary>
	/// Also implements IUpdateHandler, so GameController can call HandleUpdate/HandleLateUpdate;
	/// OnDestroy unregisters it from there.
	/// </summary>
	public class Node : MonoBehaviour, IUpdateHandler
	{
		/// <summary>
		/// Static, so one subscriber hears about popups opened by any Node: raised with true from a
		/// popup's OnOpen and with false from its OnPreDestroy, for popups created by
		/// LoadPopupAsync.
		/// </summary>
		public static event OnPopupVisibilityChangedDelegate OnPopupVisibilityChanged;

		/// <summary>
		/// Captured from localScale in OnAwake at play time and replaced by UpdateScale.
		/// </summary>
		[HideInInspector]
		public Vector3 DefaultScale;

		/// <summary>
		/// Created lazily by RunAction, so it stays null until the first action; HasRunningActions
		/// treats null and empty alike.
		/// </summary>
		public List<NodeAction> RunningActions;
		/// <summary>
		/// Last animation started by ShowNode, kept so a new show/hide request can stop the
		/// previous one first.
		/// </summary>
		private NodeAction showHideAnim;
		/// <summary>
		/// Multiplier applied by every Node to deltaSeconds in UpdateActions; the static
		/// constructor starts it at 1.
		/// </summary>
		public static float Slomo { get; private set; }

		/// <summary>
		/// HandleUpdate and HandleLateUpdate only forward to overridable hooks, so subclasses put
		/// per-frame logic in OnUpdate/OnLateUpdate.
		/// </summary>
		public void HandleUpdate () => OnUpdate ();
		protected virtual void OnUpdate () { }

		public void HandleLateUpdate () => OnLateUpdate ();
		protected virtual void OnLateUpdate () { }

		public virtual int GetUpdateOrder () => 0;

		static Node ()
		{
			Slomo = 1f;
		}

		/// <summary>
		/// Calls made while Traveler.IsTraveling is true are dropped, and the previous value stays
		/// in force.
		/// </summary>
		public static void SetSlomo (float slomo)
		{
			if ( !Traveler.IsTraveling )
			{
				Slomo = slomo;
			}
		}

		/// <summary>
		/// Default gate for updates: true only while this component is enabled and its object is
		/// active in the hierarchy.
		/// </summary>
		public virtual bool CanUpdate () => this.isActiveAndEnabled;

		/// <summary>
		/// A 3D Rigidbody gets detectCollisions toggled plus WakeUp/Sleep; a Rigidbody2D is only
		/// woken or put to sleep. An object with both gets both treatments.
		/// </summary>
		public virtual void SetCollisions (bool enable)
		{
			if ( GetComponent<Rigidbody> () != null )
			{
				GetComponent<Rigidbody> ().detectCollisions = enable;

				if ( enable )
				{
					GetComponent<Rigidbody> ().WakeUp ();
				}
				else
				{
					GetComponent<Rigidbody> ().Sleep ();
				}
			}

			if ( GetComponent<Rigidbody2D> () != null )
			{
				if ( enable )
				{
					GetComponent<Rigidbody2D> ().WakeUp ();
				}
				else
				{
					GetComponent<Rigidbody2D> ().Sleep ();
				}
			}
		}

		/// <summary>
		/// A 3D body counts if it is awake or still has detectCollisions on, so a sleeping body
		/// with detection enabled returns true. A 2D body counts only while awake.
		/// </summary>
		public virtual bool HasCollisions ()
		{
			return   ( GetComponent<Rigidbody> () != null
						&& ( !GetComponent<Rigidbody> ().IsSleeping ()
							  || GetComponent<Rigidbody> ().detectCollisions ) )
					||   ( GetComponent<Rigidbody2D> () != null
							 && !GetComponent<Rigidbody2D> ().IsSleeping () );
		}

		#region Properties
		public static Scene CurrentScene => GameController.GetCurrentScene ();
		public IShouter CurrentShouter => PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter;
		public bool IsActive => ComponentExt.IsActive (this);
		public bool IsActiveInHierarchy => gameObject.activeInHierarchy;

		/// <summary>
		/// Each Initial* value is set in Awake after OnAwake has run, so transform changes made in
		/// a subclass OnAwake are part of the snapshot.
		/// </summary>
		public Vector2 InitialPosition { get; private set; }
		public Vector3 InitialPosition3 { get; private set; }
		public Vector2 InitialPositionAbsolute { get; private set; }
		public Vector3 InitialPositionAbsolute3 { get; private set; }

		/// <summary>
		/// Stored as Vector2, so the z component of localScale is dropped.
		/// </summary>
		public Vector2 InitialScale { get; private set; }

		public Quaternion InitialRotation { get; private set; }
		public Quaternion InitialRotationAbsolute { get; private set; }
		#endregion

		#region LifeCycle
		/// <summary>
		/// Order is hook, then transform snapshot, then OnPostAwake, so post-awake listeners
		/// already see the Initial* values.
		/// </summary>
		public void Awake ()
		{
			OnAwake ();

			InitialPosition = transform.localPosition;
			InitialPositionAbsolute = transform.position;

			InitialPosition3 = transform.localPosition;
			InitialPositionAbsolute3 = transform.position;

			InitialScale = transform.localScale;

			InitialRotation = transform.localRotation;
			InitialRotationAbsolute = transform.rotation;

			OnPostAwake?.Invoke (this);
		}

		/// <summary>
		/// Same pattern as the other lifecycle entries: the virtual hook runs first, then the
		/// public callback.
		/// </summary>
		public void Reset ()
		{
			OnReset ();
			OnPostReset?.Invoke (this);
		}

		public void Start ()
		{
			OnStart ();
			OnPostStart?.Invoke (this);
		}

		/// <summary>
		/// Unregisters from update callbacks and stops every action, which also removes the node
		/// from the scene, before OnDie and OnPostDie run.
		/// </summary>
		public void OnDestroy ()
		{
			GameController.UnregisterUpdateCallback (this);

			StopAllActions ();

			OnDie ();
			OnPostDie?.Invoke (this);
		}

		/// <summary>
		/// Only forwards edits made outside play mode; inspector changes during play do not reach
		/// OnEditorChanged.
		/// </summary>
		public void OnValidate ()
		{
			if ( !Application.isPlaying )
			{
				OnEditorChanged ();
			}
		}

		public void OnEnable ()
		{
			OnActiveChanged (true);
			OnPostActivate?.Invoke (this, true);
		}

		public void OnDisable ()
		{
			OnActiveChanged (false);
			OnPostActivate?.Invoke (this, false);
		}

		/// <summary>
		/// gameClient is only cached in play mode. In edit mode it stays null, and
		/// ClearServerListeners null-checks it for that reason.
		/// </summary>
		protected virtual void OnAwake ()
		{
			if ( Application.isPlaying )
			{
				gameClient = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance;
				DefaultScale = gameObject.transform.localScale;
			}
		}

		protected virtual void OnReset () { }
		/// <summary>
		/// Subclasses that override OnStart must call base, or RegisterServerCommands never runs.
		/// </summary>
		protected virtual void OnStart ()
		{
			RegisterServerCommands ();
		}

		/// <summary>
		/// Overrides must call base to keep actions stopped and server listeners cleared when the
		/// object dies.
		/// </summary>
		protected virtual void OnDie ()
		{
			StopAllActions ();

			ClearServerListeners ();
		}

		protected virtual void OnEditorChanged () { }
		protected virtual void OnActiveChanged (bool bEnable) { }

		/// <summary>
		/// Unity sends these renderer visibility messages; each runs the hook, then
		/// OnPostVisilibity with the new state.
		/// </summary>
		public void OnBecameInvisible ()
		{
			OnVisibilityChanged (false);
			OnPostVisilibity?.Invoke (this, false);
		}

		public void OnBecameVisible ()
		{
			OnVisibilityChanged (true);
			OnPostVisilibity?.Invoke (this, true);
		}

		protected virtual void OnVisibilityChanged (bool visible) { }

		/// <summary>
		/// Public delegate fields, so outside code can append handlers; each is invoked right after
		/// its matching virtual hook.
		/// </summary>
		public Action<Node> OnPostAwake;
		public Action<Node> OnPostReset;
		public Action<Node> OnPostStart;
		public Action<Node> OnPostDie;
		public Action<Node, bool> OnPostActivate;
		public Action<Node, bool> OnPostVisilibity;

		#endregion LifeCycle

		protected GameClient gameClient;

		#region Server
		protected virtual void RegisterServerCommands () { }

		/// <summary>
		/// Both lookups go through gameClient, so they only work after OnAwake ran in play mode.
		/// </summary>
		public T GetShouter<T> () where T : IShouter => gameClient.GetShouter<T>();
		public T GetAnimManager<T> () where T : IAnimationManager => gameClient.GetAnimManager<T>();
		protected void SubscribeToServerEvent (string name, System.Action<ServerCommand> handler) => gameClient.RegisterServerListener (this, name, handler);
		/// <summary>
		/// Wraps the handler so it receives the "params" entry of the SmartFox event Params, cast
		/// with as; a value of another type reaches the handler as null.
		/// </summary>
		protected void SubscribeToServerExtension(string name, Action<Sfs2X.Entities.Data.ISFSObject> handler) => gameClient.RegisterServerListener(this, name, (command) => handler(command.SmartFoxEvent.Params["params"] as Sfs2X.Entities.Data.ISFSObject));

		protected void UnsubscribeToServerEvent (string name) => gameClient.UnregisterServerListener (this, name);
		/// <summary>
		/// Drops every listener this node registered on the client; safe to call when OnAwake never
		/// cached a client.
		/// </summary>
		public virtual void ClearServerListeners ()
		{
			if ( gameClient != null )
			{
				gameClient.UnregisterServerListener (this);
			}
		}
		#endregion Server

		/// <summary>
		/// Keeps DefaultScale and the live localScale in step.
		/// </summary>
		public void UpdateScale (Vector3 scale)
		{
			DefaultScale = scale;
			gameObject.transform.localScale = DefaultScale;
		}

		#region UI Controls handler
		/// <summary>
		/// The Get* helpers in this group search the whole scene by name through GetWidget, not
		/// just this node's children.
		/// </summary>
		public Transform GetTransform (string targetTransform) => GetWidget<Transform> (targetTransform);
		public GameObject GetGameObject (string targetGameObject)
		{
			var widget = GetWidget<Transform> (targetGameObject);
			return widget ? widget.gameObject : null;
		}
		public tk2dBaseSprite GetBaseSprite (string sprite) => GetWidget<tk2dBaseSprite> (sprite);
		public tk2dSprite GetSprite (string sprite) => GetWidget<tk2dSprite> (sprite);
		public tk2dSlicedSprite GetSlicedSprite (string sprite) => GetWidget<tk2dSlicedSprite> (sprite);
		public Button GetButton (string button) => GetWidget<Button> (button);
		public CheckBox GetCheckBox (string checkBox) => GetWidget<CheckBox> (checkBox);
		public tk2dTextMesh GetLabel (string label) => GetWidget<tk2dTextMesh> (label);
		public Avatar GetAvatar (string avatar) => GetWidget<Avatar> (avatar);
		public Node GetNode (string node) => GetWidget<Node> (node);
		public ParticleEmitter GetParticleEmitter (string targetParticleEmitter) => GetWidget<ParticleEmitter> (targetParticleEmitter);

		/// <summary>
		/// GameObject.Find only sees active objects. Returns null when nothing by that name is
		/// found or the match lacks a component of type T.
		/// </summary>
		public T GetWidget<T> (string widgetName) where T : Component
		{
			T ret = null;

			GameObject widgetObj = GameObject.Find (widgetName);

			if ( widgetObj != null )
			{
				ret = widgetObj.GetComponent<T> ();
			}

			return ret;
		}

		/// <summary>
		/// The GetChild* helpers search under this node's own GameObject through GetChildWidget.
		/// </summary>
		public Transform GetChildTransform (string transform) => GetChildWidget<Transform> (transform);
		public RectTransform GetChildRectTransform (string transform) => GetChildWidget<RectTransform> (transform);
		public UI.AnchorTransform GetChildAnchorTransform (string transform) => GetChildWidget<UI.AnchorTransform> (transform);
		public GameObject GetChildGameObject (string gameObject) => GetChildWidget<Transform> (gameObject).NullChain (t => t.gameObject);
		public tk2dSprite GetChildSprite (string sprite) => GetChildWidget<tk2dSprite> (sprite);
		public tk2dSlicedSprite GetChildSlicedSprite (string sprite) => GetChildWidget<tk2dSlicedSprite> (sprite);
		public tk2dBaseSprite GetChildBaseSprite (string sprite) => GetChildWidget<tk2dBaseSprite> (sprite);
		public Button GetChildButton (string button) => GetChildWidget<Button> (button);
		public CheckBox GetChildCheckBox (string checkBox) => GetChildWidget<CheckBox> (checkBox);
		public Label GetChildPsLabel (string label) => GetChildWidget<Label> (label);
		public tk2dTextMesh GetChildLabel (string label) => GetChildWidget<tk2dTextMesh> (label);
		public Avatar GetChildAvatar (string avatar) => GetChildWidget<Avatar> (avatar);
		public Node GetChildNode (string node) => GetChildWidget<Node> (node);
		public ParticleEmitter GetChildParticleEmitter (string targetParticleEmitter) => GetChildWidget<ParticleEmitter> (targetParticleEmitter);
		#endregion UI Controls handler


		#region Widgets handler

		public T GetChildWidget<T> (string widgetName) where T : Component => GetChildWidget<T> (widgetName, gameObject);
		public T GetChildWidget<T> (string widgetName, Component parent) where T : Component => GetChildWidget<T> (widgetName, parent.GetGameObjectSafe ());

		/// <summary>
		/// Tries parent.transform.FindChild first, then a depth-first name search. The first object
		/// found is used; if it lacks T, null is returned and no further match is searched.
		/// </summary>
		public T GetChildWidget<T> (string widgetName, GameObject parent) where T : Component
		{
			T ret = null;
			GameObject widgetObj = null;

			var toReturn = parent.transform.FindChild (widgetName);

			if ( toReturn )
			{
				widgetObj = toReturn.gameObject;
			}

			if ( !widgetObj )
			{
				widgetObj = GetFirstChildByNameRecursive (parent, widgetName);
			}

			if ( widgetObj != null )
			{
				ret = widgetObj.GetComponent<T> ();
			}

			return ret;
		}

		public List<T> GetAllChildrenWidget<T> (GameObject parent) where T : class
		{
			return GetAllChildrenWidget<T> (parent, false);
		}

		/// <summary>
		/// Looks at direct children only; a null parent means this node's GameObject. With
		/// onlyActive, children inactive in the hierarchy are skipped.
		/// </summary>
		public List<T> GetAllChildrenWidget<T> (GameObject parent, bool onlyActive) where T : class
		{
			List<T> widgetList = new List<T> ();
			var p = parent ?? gameObject;

			foreach ( Transform child in p.transform )
			{
				T widget = child.GetComponent<T> ();

				if ( widget != null )
				{
					if ( !onlyActive || child.gameObject.activeInHierarchy )
					{
						widgetList.Add (widget);
					}
				}
			}

			return widgetList;
		}

		/// <summary>
		/// Depth counts only children that carry Widgets: a child without any is always searched
		/// through at the same depth, active or not. A child with Widgets is taken only if active;
		/// its Widgets are added, and its children are searched with depth-1 while depth &gt; 1.
		/// Example: depth 1, root → plain container → widget W → widget X gives only W.
		/// </summary>
		public static List<IInputHandler> GetAllChildrenInputProcessors (GameObject parent, int depth = 1)
		{
			var widgetList = new List<IInputHandler> ();

			foreach ( var child in parent.transform )
			{
				var widgets = ((Transform) child).GetComponents<Widget> ();

				if ( widgets != null && widgets.Length > 0 )
				{
					if ( ((Transform) child).gameObject.activeInHierarchy )
					{
						widgetList.AddRange (widgets);

						if ( depth > 1 )
						{
							widgetList.AddRange (GetAllChildrenInputProcessors (((Transform) child).gameObject, depth - 1));
						}
					}

				}
				else
				{
					widgetList.AddRange (GetAllChildrenInputProcessors (((Transform) child).gameObject, depth));
				}
			}

			return widgetList;
		}

		public List<T> GetAllChildrenWidgetRecursive<T> (GameObject parent) where T : Component
		{
			return GetAllChildrenWidgetRecursive<T> (parent, false);
		}

		/// <summary>
		/// Walks the whole subtree in pre-order: each child's component comes before its
		/// descendants'. A null parent means this node's GameObject.
		/// </summary>
		public List<T> GetAllChildrenWidgetRecursive<T> (GameObject parent, bool onlyActive) where T : Component
		{
			var widgetList = new List<T> ();
			var p = parent ?? this.gameObject;

			foreach ( Transform child in p.transform )
			{
				T widget = child.GetComponent<T> ();

				if ( widget != null )
				{
					if ( !onlyActive || widget.gameObject.activeInHierarchy )
					{
						widgetList.Add (widget);
					}
				}

				if ( child.gameObject != null )
				{
					widgetList.AddRange (GetAllChildrenWidgetRecursive<T> (child.gameObject, onlyActive));
				}
			}

			return widgetList;
		}

		/// <summary>
		/// Checks FindChild on the current object, then each child in order, comparing the child's
		/// name or recursing into it, and stops at the first hit.
		/// </summary>
		private static GameObject GetFirstChildByNameRecursive (GameObject gameObject, string childName)
		{
			GameObject ret = null;

			var childTransform = gameObject.transform.FindChild (childName);

			if ( childTransform )
			{
				ret = childTransform.gameObject;
			}

			if ( !ret )
			{
				foreach ( Transform child in gameObject.transform )
				{
					ret = child.gameObject.name == childName ? child.gameObject : GetFirstChildByNameRecursive (child.gameObject, childName);

					if ( ret )
					{
						break;
					}
				}
			}

			return ret;
		}
		#endregion Widgets handler

		#region Scene Related method
		/// <summary>
		/// Number of DownloadImage requests whose callback has not yet run.
		/// </summary>
		protected static int PendingDownloads() { return activeDownloads; }
		/// <summary>
		/// One PopupTag per LoadPopupAsync in flight. ClosePopup removing a tag makes that load
		/// give up after its asset arrives, and IsPopupLoading reads this list.
		/// </summary>
		protected static readonly List<PopupTag> _loadingPopups = new List<PopupTag> ();
		/// <summary>
		/// Counts loads in flight separately from the list: it is only changed at the start and in
		/// the finally of LoadPopupAsync, so ClosePopup's removals do not lower it.
		/// </summary>
		private static int numLoadingPopups = 0;

		/// <summary>
		/// Prefixes url with "graphicsResources" and ProjectSettings.GetParentName() via
		/// Utils.CombinePaths, then defers to DownloadImage.
		/// </summary>
		public void DownloadGraphicsResources (string url, GameObject imgHolder, DownloadController.CacheType cacheType = DownloadController.CacheType.ExpireTime, object cacheValue = null, Vector2 size = default(Vector2), Action<bool, GameObject> OnCompleted = null)
		{
			DownloadImage (Utils.CombinePaths ("graphicsResources", ProjectSettings.GetParentName (), url), imgHolder, cacheType, cacheValue, size, OnCompleted);
		}

		protected static int activeDownloads = 0;

		/// <summary>
		/// A null holder or an inactive node ends at once with OnCompleted(false, null), with no
		/// request and no counter change.
		/// </summary>
		public void DownloadImage (string url, GameObject imgHolder, DownloadController.CacheType cacheType = DownloadController.CacheType.ExpireTime, object cacheValue = null, Vector2 size = default(Vector2), Action<bool, GameObject> OnCompleted = null)
		{
			if ( imgHolder == null || !ComponentExt.IsActive (this) )
			{
				if ( OnCompleted != null )
				{
					OnCompleted (false, null);
				}

				return;
			}

			var dwl = GameController.GetInstance ().DownloadController;

			// Save previos scale
			float prevRatio;
			// prevRatio is the holder's visible aspect before the swap. Example: mesh bounds 1×1
			// with localScale (2,1) gives 1 × 2/1 = 2.
			var prevScale = (Vector2) imgHolder.transform.localScale;
			var filter = imgHolder.GetComponent<MeshFilter> ().NullChain (f => f.sharedMesh);
			if ( filter != null )
			{
				prevRatio = filter.bounds.size.x / filter.bounds.size.y;
				prevRatio *= prevScale.x / prevScale.y;
			}
			else
			{
				// Renderer.bounds is already in world space, so the scale ratio is not applied
				// again on this path.
				prevRatio = imgHolder.GetComponent<Renderer> ().bounds.size.x / imgHolder.GetComponent<Renderer> ().bounds.size.y;
				UnityEngine.Debug.LogWarning (imgHolder.name + " should already contain a MeshFilter", gameObject);
			}

			if ( cacheValue == null )
			{
				// Used when the caller passes no cacheValue; its meaning depends on cacheType in
				// DownloadController.
				cacheValue = 3600;
			}

			// Incremented before the request; the callback decrements it on both success and
			// failure.
			activeDownloads++;

			// Download
			dwl.DownloadImage (url, cacheType, cacheValue, (success, texture) =>
			{
				if ( success && texture != null && imgHolder != null )
				{
					// Insert texture information
					RenderUtils.ConvertToQuadMesh (imgHolder, true);

					RenderUtils.CreateSpriteFromTexture (texture, imgHolder.GetComponent<Renderer> ());

					// Starts from size when both parts are positive, otherwise from the old scale,
					// and then stretches x only so the texture's aspect shows. Example: prevScale
					// (2,1), prevRatio 2, 100×100 texture gives texRatio 1 and x = 2 × 1/2 = 1, so
					// the scale becomes (1,1). The Vector2 becomes a Vector3 with z 0.
					Vector2 newSize = size.x > 0 && size.y > 0 ? size : prevScale;

					var texRatio = (float) texture.width / (float) texture.height;
					newSize.x = newSize.x * (texRatio / prevRatio);
					imgHolder.transform.localScale = newSize;


					if ( OnCompleted != null )
					{
						OnCompleted (true, imgHolder);
					}
				}
				else
				{
					if ( OnCompleted != null )
					{
						OnCompleted (false, imgHolder);
					}
				}

				activeDownloads--;
			}, true);
		}
		#endregion Scene Related method

		#region Action handler
		public virtual bool RunAction (NodeAction action, Component comp) => RunAction (action, comp.GetGameObjectSafe ());

		/// <summary>
		/// Works only in play mode with a non-null action and a current scene; otherwise it returns
		/// false and logs, and in edit mode it returns false silently. The action targets the given
		/// GameObject or this node's own, is started, and the node is added to the scene.
		/// </summary>
		public virtual bool RunAction (NodeAction action, GameObject GameObject = null)
		{
			if ( Application.isPlaying )
			{
				Scene currentScene = GameController.GetCurrentScene ();

				if ( action != null && currentScene != null )
				{
					if ( RunningActions == null )
					{
						RunningActions = new List<NodeAction> ();
					}

					int index = RunningActions.Count;

					RunningActions.Add (action);
					RunningActions [index].GameObject = GameObject ?? gameObject;
					RunningActions [index].Run ();

					currentScene.AddNode (this);

					return true;
				}
				else
				{
					UnityEngine.Debug.Log (string.Format ("Failed to run action =>  action: {0} - scene: {1}", action == null ? "MISSING ACTION" : action.ToString (), currentScene == null ? "MISSING SCENE" : currentScene.ToString ()));
				}
			}

			return false;
		}

		/// <summary>
		/// Each action gets Stop(true) before the list is cleared and the node leaves the scene. If
		/// there is no current scene, nothing is stopped and the list is kept.
		/// </summary>
		public virtual void StopAllActions ()
		{
			if ( Application.isPlaying )
			{
				Scene currentScene = GameController.GetCurrentScene ();
				if ( RunningActions != null && currentScene != null )
				{
					for ( int i = 0; i < RunningActions.Count; i++ )
					{
						RunningActions [i].Stop (true);
					}

					// Clear
					RunningActions.Clear ();
					currentScene.RemoveNode (this);
				}
			}
		}

		/// <summary>
		/// With no running actions it only removes the node from the scene. A given instance is
		/// removed without Stop being called. Otherwise every entry whose exact runtime type is T
		/// (subclasses do not match) is removed, filtered by Tag when actionTag is given. Null
		/// entries are always removed. None of these removal paths touch the scene.
		/// </summary>
		public virtual void StopAction<T> (T action = null, string actionTag = null) where T : NodeAction
		{
			if ( !this.HasRunningActions () )
			{
				var currentScene = GameController.GetCurrentScene ();

				if ( currentScene != null )
				{
					currentScene.RemoveNode (this);
				}

				return;
			}

			if ( action != null )
			{
				RunningActions.Remove (action);
			}
			else
			{
				for ( int i = RunningActions.Count - 1; i >= 0; i-- )
				{
					var action_i = RunningActions [i];
					if ( action_i == null || ( (typeof (T) == action_i.GetType ()) && ( actionTag == null || actionTag == action_i.Tag ) ) )
					{
						RunningActions.RemoveAt (i);
					}
				}
			}
		}

		/// <summary>
		/// Runs only when this component is enabled and IsActive holds. Iterates backwards so
		/// removals do not skip entries. The i &gt;= Count check and the Remove by reference cover
		/// actions whose Update removed other entries. Example: Slomo 0.5 and deltaSeconds 0.02
		/// advance each action by 0.01. When the list ends empty, the node leaves the scene.
		/// </summary>
		public virtual void UpdateActions (float deltaSeconds)
		{
			if ( RunningActions != null && RunningActions.Count > 0 && IsActive && enabled )
			{
				float scaledDelta = Slomo * deltaSeconds;

				for ( int i = RunningActions.Count - 1; i >= 0; i-- )
				{
					if ( i >= RunningActions.Count )
					{
						continue;
					}

					var action_i = RunningActions [i];

					if ( action_i != null )
					{
						action_i.Update (scaledDelta);
					}

					if ( action_i == null || action_i.HasFinished )
					{
						RunningActions.Remove (action_i);
					}
				}

				if ( RunningActions.Count == 0 )
				{
					var currentScene = GameController.GetCurrentScene ();

					if ( currentScene != null )
					{
						currentScene.RemoveNode (this);
					}
				}
			}
		}

		public bool HasRunningActions ()
		{
			return RunningActions != null && RunningActions.Count > 0;
		}

		/// <summary>
		/// Clamps to 0..1 and changes only alpha. GetComponentsInChildren skips inactive children,
		/// so hidden parts keep their old alpha.
		/// </summary>
		public void SetOpacity (float opacity)
		{
			opacity = Mathf.Clamp01 (opacity);

			foreach ( var sprite in GetComponentsInChildren<tk2dBaseSprite> () )
			{
				sprite.color = Utils.ColorWithAlpha (sprite.color, opacity);
			}

			foreach ( var textMesh in GetComponentsInChildren<tk2dTextMesh> () )
			{
				textMesh.color = Utils.ColorWithAlpha (textMesh.color, opacity);
			}

			foreach ( var spriteRenderer in GetComponentsInChildren<SpriteRenderer> () )
			{
				spriteRenderer.color = Utils.ColorWithAlpha (spriteRenderer.color, opacity);
			}
		}

		/// <summary>
		/// Replaces RGB but keeps each component's current alpha, so a set opacity survives.
		/// </summary>
		public void SetColor (Color color)
		{
			foreach ( var sprite in GetComponentsInChildren<tk2dBaseSprite> () )
			{
				sprite.color = Utils.ColorWithAlpha (color, sprite.color.a);
			}

			foreach ( var textMesh in GetComponentsInChildren<tk2dTextMesh> () )
			{
				textMesh.color = Utils.ColorWithAlpha (color, textMesh.color.a);
			}

			foreach ( var spriteRenderer in GetComponentsInChildren<SpriteRenderer> () )
			{
				spriteRenderer.color = Utils.ColorWithAlpha (color, spriteRenderer.color.a);
			}
		}

		/// <summary>
		/// Reads the first match in the order tk2d sprite, text mesh, SpriteRenderer, and returns 1
		/// when the node has none of them.
		/// </summary>
		public float GetOpacity ()
		{
			var sprites = GetComponentsInChildren<tk2dBaseSprite> ();
			if ( sprites.Length > 0 )
			{
				return sprites [0].color.a;
			}

			var textMeshes = GetComponentsInChildren<tk2dTextMesh> ();
			if ( textMeshes.Length > 0 )
			{
				return textMeshes [0].color.a;
			}

			var spriteRenderers = GetComponentsInChildren<SpriteRenderer> ();
			if ( spriteRenderers.Length > 0 )
			{
				return spriteRenderers [0].color.a;
			}

			return 1f;
		}

		/// <summary>
		/// Hiding a node that is already inactive just calls onFinished. Otherwise any previous
		/// show/hide animation is stopped, the node is activated, and the scale starts at zero for
		/// show or one for hide before the factory animation runs. onFinished fires from its
		/// OnFinish.
		/// </summary>
		public void ShowNode (bool show, float duration = 0.4f, Action onFinished = null, Interpolator interpolator = null)
		{
			if ( !IsActive && !show )
			{
				onFinished?.Invoke ();
				return;
			}

			if ( showHideAnim != null )
			{
				StopAction (showHideAnim);
			}

			this.SetActive (true);
			transform.localScale = show ? Vector3.zero : Vector3.one;

			showHideAnim = NodeActionFactory.CreateShowHideNodeAnim (this, show, duration, interpolator);
			RunAction (showHideAnim.OnFinish (a => onFinished?.Invoke ()));
		}

		protected virtual GameObject InstantiateObject (GameObject go) => InstantiateObject (go, transform);

		protected virtual GameObject InstantiateObject (GameObject go, Transform parent) => InstantiateObject (go, parent, Vector2.zero);

		/// <summary>
		/// The instance copies the parent's localScale as its own localScale and is placed at
		/// newPos. This node's sorting order is then refreshed.
		/// </summary>
		protected virtual GameObject InstantiateObject (GameObject go, Transform parent, Vector3 newPos)
		{
			var instance = UnityEngine.Object.Instantiate (go);
			instance.transform.parent = parent;
			instance.transform.localScale = parent.localScale;
			instance.transform.localPosition = newPos;

			UpdateSortingOrder ();

			return instance;
		}

		private void DumpLoadingPopups(string prefix) {
			Debug.Log( string.Format("[{0}] Loading Popups", prefix) );
			foreach( var pt in _loadingPopups ) {
				Debug.Log( string.Format(" > {0}, {1}", pt.PopupType, pt.Tag) );
			}
		}

		/// <summary>
		/// The default root is "Prefabs/Popups"; the Game variant uses
		/// ProjectSettings.GetResourceFolder(false) instead.
		/// </summary>
		public bool OpenPopupUnique<T> (Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null) where T : Popup
		{
			return this.OpenPopupUnique<T> ("Prefabs/Popups", onPopupLoaded, onPreDestroy, popupTag );
		}

		public bool OpenPopupUniqueGame<T> (Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null) where T : Popup
		{
			return this.OpenPopupUnique<T> (string.Format ("{0}/Prefabs/Popups", ProjectSettings.GetResourceFolder (false)), onPopupLoaded, onPreDestroy, popupTag);
		}

		/// <summary>
		/// Returns false without loading when a popup of type T with this tag is already loading or
		/// present and not closing.
		/// </summary>
		public bool OpenPopupUnique<T> (string root, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null) where T : Popup
		{
			if( this.IsPopupOpen<T>(popupTag) ) {
				return false;
			}
			this.OpenPopup<T>(root, onPopupLoaded, onPreDestroy, popupTag);
			return true;
		}

		/// <summary>
		/// The Open* overloads append p.Open() to the caller's callback by delegate combination, so
		/// the caller's setup runs first. A null callback leaves just Open.
		/// </summary>
		public void OpenPopup<T> (Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null) where T : Popup => this.LoadPopup (onPopupLoaded + ( p => p.Open () ), onPreDestroy, popupTag);
		public void OpenPopupGame<T> (Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null) where T : Popup => this.LoadPopupGame (onPopupLoaded + ( p => p.Open () ), onPreDestroy, popupTag);
		public void OpenPopup<T> (string root, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null) where T : Popup => this.LoadPopup<T> (root, onPopupLoaded + ( p => p.Open () ), onPreDestroy, popupTag);
		public void OpenPopup<T> (string root, Vector2 position, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null) where T : Popup => this.LoadPopup<T> (root, position, onPopupLoaded + ( p => p.Open () ), onPreDestroy, popupTag);
		/// <summary>
		/// Returns an iterator that only does work when run through StartCoroutine.
		/// </summary>
		private IEnumerator OpenPopupAsync<T> (string root, Vector2 position, Action<T> onPopupLoaded, Popup.OnPopupDelegate onPreDestroy, string popupTag = null) where T : Popup => this.LoadPopupAsync (root, position, onPopupLoaded + ( p => p.Open () ), onPreDestroy, popupTag);

		public void LoadPopup<T> (Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null) where T : Popup => this.LoadPopup ("Prefabs/Popups", onPopupLoaded, onPreDestroy, popupTag);
		/// <summary>
		/// Builds its root from ProjectSettings.GetParentName().
		/// </summary>
		public void LoadPopupGame<T> (Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null) where T : Popup => this.LoadPopup (string.Format ("{0}/Prefabs/Popups", ProjectSettings.GetParentName ()), onPopupLoaded, onPreDestroy, popupTag);
		public void LoadPopup<T> (string root, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null) where T : Popup => this.LoadPopup<T> (root, Vector2.zero, onPopupLoaded, onPreDestroy, popupTag);
		/// <summary>
		/// The coroutine runs on this node's MonoBehaviour, so the load is tied to this component.
		/// </summary>
		public void LoadPopup<T> (string root, Vector2 position, Action<T> onPopupLoaded = null, Popup.OnPopupDelegate onPreDestroy = null, string popupTag = null) where T : Popup
		{
			this.StartCoroutine (LoadPopupAsync (root, position, onPopupLoaded, onPreDestroy, popupTag));
		}

		/// <summary>
		/// Exceptions such as a null asset or an asset that is not a GameObject are logged, and
		/// null is returned.
		/// </summary>
		private T InstantiatePopup<T> (UnityEngine.Object prefab) where T : Popup
		{
			try
			{
				return ( (GameObject) UnityEngine.Object.Instantiate (prefab) ).GetComponent<T> ();
			}
			catch (Exception e)
			{
				PSLog.F (CommonLogCategories.Core).Invoke ( PSLog.Format (CommonLogCategories.Core, "Failed to instantiate: popup:{0}, error:{1}", typeof(T).Name, e) );
			}

			return null;
		}

		/// <summary>
		/// Registers a tag, then loads root/TypeName asynchronously. After the yield the load stops
		/// if ClosePopup removed the tag. Otherwise the popup is instantiated and set up, and
		/// onPopupLoaded runs. The finally always removes this exact tag and decrements the count,
		/// even on yield break.
		/// </summary>
		private IEnumerator LoadPopupAsync<T> (string root, Vector2 position, Action<T> onPopupLoaded, Popup.OnPopupDelegate onPreDestroy, string popupTag = null) where T : Popup
		{
			var popupType = typeof (T);
			var loadingTag = new PopupTag (popupType, popupTag);

			_loadingPopups.Add (loadingTag);
			numLoadingPopups++;

			try
			{
				ResourceRequest request = Resources.LoadAsync (Utils.CombinePaths (root, popupType.Name));
				yield return request;
				// Closed while it was loading (ClosePopup dropped its loading tag): it is not shown.
				if ( !_loadingPopups.Contains (loadingTag) )
					yield break;

				T popup = InstantiatePopup <T> (request.asset);
				if ( popup == null )
				{
					yield break;
				}

				// Tag is set before the callbacks run, so FindPopup and ClosePopup can match it
				// right away.
				popup.Tag = popupTag;
				popup.transform.localPosition = position;
				popup.OnPreDestroy += onPreDestroy;
				// PreInit runs now unless DelayedPreInit returns true.
				if ( !popup.DelayedPreInit () ) popup.PreInit ();

				// Opening raises OnPopupVisibilityChanged and plays the intro tween; closing plays
				// the outro only while the popup is active and enabled; pre-destroy reports it
				// hidden.
				popup.OnOpen += p =>
				{
					OnPopupVisibilityChanged?.Invoke (p, true);
					popup.IntroTween ();
				};
				popup.OnClosed += p =>
				{
					if ( p.isActiveAndEnabled ) popup.OutroTween ();
				};
				popup.OnPreDestroy += p =>
				{
					OnPopupVisibilityChanged?.Invoke (popup, false);
				};

				onPopupLoaded?.Invoke (popup);
			}
			finally
			{
				_loadingPopups.Remove (loadingTag);
				numLoadingPopups--;
			}
		}

		/// <summary>
		/// Scene-wide search over active objects of type T, skipping popups that are closing. A
		/// null tag matches any popup.
		/// </summary>
		public T FindPopup<T> (string popupTag = null) where T : Popup
		{
			var popups = UnityEngine.Object.FindObjectsOfType (typeof (T));
			foreach ( var p in popups )
			{
				var popup = p as T;
				if ( popup == null || popup.IsClosing )
					continue;
				if ( popupTag == null || popupTag.Equals (popup.Tag) )
				{
					return popup;
				}
			}

			return null;
		}

		/// <summary>
		/// Closes every matching instance, including ones already closing, then drops pending loads
		/// so they are not shown. A null or empty tag drops every pending load of T; otherwise only
		/// loads with an equal tag are dropped. For instances, only null matches all: an empty tag
		/// matches only instances whose Tag is empty.
		/// </summary>
		public void ClosePopup<T> (string popupTag = null) where T : Popup
		{
			Type popupType = typeof (T);

			var popups = UnityEngine.Object.FindObjectsOfType (typeof (T));
			foreach ( var p in popups )
			{
				var popup = p as T;
				if ( popup == null )
					continue;
				if ( popupTag == null || popupTag.Equals (popup.Tag) )
				{
					popup.Close ();
				}
			}

			// Drop reference
			if ( string.IsNullOrEmpty (popupTag) )
			{
				_loadingPopups.RemoveAll (t => t.PopupType == popupType);
			}
			else
			{
				_loadingPopups.RemoveAll (t => ( t.PopupType == popupType
												 && !string.IsNullOrEmpty (t.Tag)
												 && t.Tag.Equals (popupTag) ));
			}
		}

		public bool IsPopupOpen<T> (string popupTag = null) where T : Popup
		{
			return this.IsPopupLoading<T> (popupTag) || FindPopup<T> (popupTag) != null;
		}

		public int NumPopupLoading()
		{
			return numLoadingPopups;
		}

		/// <summary>
		/// A null or empty tag matches any pending load of T; otherwise the pending load's tag must
		/// be equal. Example: a load tagged "a" is found by "a" and by null, but not by "b".
		/// </summary>
		public bool IsPopupLoading<T> (string popupTag = null) where T : Popup
		{
			var tt = typeof (T);
			return _loadingPopups.FindAll (t => ( ( string.IsNullOrEmpty (popupTag) && t.PopupType == typeof (T) )
													  || ( t.PopupType == tt
														&& !string.IsNullOrEmpty (t.Tag)
														&& t.Tag.Equals (popupTag) ) ) ).Count > 0;
		}
		#endregion Action handler

		/// <summary>
		/// Base value passed to IncSortingOrderRecursively by UpdateSortingOrder.
		/// </summary>
		protected int defaultZ;
		protected static List<WidgetContainer> openWidgetContainers = new List<WidgetContainer> (8);

		/// <summary>
		/// Renderers that are null or already at sortingOrder 100 or above are excluded by the
		/// predicate.
		/// </summary>
		public void UpdateSortingOrder ()
		{
			gameObject.IncSortingOrderRecursively (defaultZ, r => ( r != null ) && r.sortingOrder < 100);
		}

		/// <summary>
		/// Opens a SimpleMessage PopupSystem without the remember option and reports only the
		/// accept flag.
		/// </summary>
		public void ShowMessage (string message, string title = null, Action<bool> onAccept = null, string popupTag = null, bool hasButton = true, ShaderPreset buttonPreset = null, bool autoClose = false)
		{
			this.OpenPopup<PopupSystem> (p => p.Init (message, PopupSystem.CustomType.SimpleMessage, title, false, (accept, remember) =>
			{
				if ( onAccept != null )
				{
					onAccept (accept);
				}
			}, hasButton, buttonPreset, autoClose), null, popupTag);
		}

		public void ShowMessageRemember (string message, string title = null, Action<bool, bool> onAccept = null, string popupTag = null)
		{
			this.OpenPopup<PopupSystem> (p => p.Init (message, PopupSystem.CustomType.SimpleMessage, title, true, (accept, remember) =>
			{
				onAccept?.Invoke (accept, remember);
			}), null, popupTag);
		}

		/// <summary>
		/// The preference key is "game.reminder.key." plus key, e.g. "x" gives
		/// "game.reminder.key.x". If it exists, action runs with no popup. Otherwise action runs
		/// only on accept, and the key is stored if remember was ticked or deleted if not.
		/// Declining does nothing.
		/// </summary>
		public void CheckReminderAndRun (string message, string key, Action action, string title = null, string popupTag = null)
		{
			var finalKey = string.Format ("game.reminder.key.{0}", key);

			// Check if reminder
			if ( PlayerPrefs.HasKey (finalKey) )
			{
				action ();
			}
			else
			{
				this.OpenPopup<PopupSystem> (p => p.Init (message, PopupSystem.CustomType.SimpleMessage, title, true, (accept, remember) =>
				{
					if( accept ) {
						action ();

						if( remember ) {
							PlayerPrefs.SetInt (finalKey, 1);
						} else {
							PlayerPrefs.DeleteKey (finalKey);
						}
					}
				}), null, popupTag);
			}
		}

		/// <summary>
		/// Does nothing for a null or empty tag, since ClosePopup with null would close every
		/// PopupSystem.
		/// </summary>
		public void CloseMesssage (string popupTag)
		{
			if( !string.IsNullOrEmpty (popupTag) ) {
				this.ClosePopup<PopupSystem> (popupTag);
			}
		}

		/// <summary>
		/// Uses the same key format as CheckReminderAndRun, so the next call shows the popup again.
		/// </summary>
		public void ForgetReminder (string key)
		{
			PlayerPrefs.DeleteKey (string.Format ("game.reminder.key.{0}", key));
		}

		/// <summary>
		/// When locale is true, text is a key looked up in Locales.
		/// </summary>
		public void ShowErrorMessage (string text, PopupError.FeedbackType type, bool locale = true, string popupTag = null)
		{
			this.OpenPopup<PopupError> (x =>
			{
				x.SetText (locale ? Locales.GetInstance ().Get (text) : text);
				x.SetFeedback (type);
			}, null, popupTag);
		}

		/// <summary>
		/// A tagged dialog first closes any PopupGeneric with the same tag, so a reused tag
		/// replaces the old one. Accept, Cancel and Close each report their ResultCode and then
		/// close the popup. Without cancel, the cancel button is hidden and accept is moved to x =
		/// 0. Without close, the close button is hidden.
		/// </summary>
		public void ShowDialog (string title, string message, Action<PopupGeneric.ResultCode> onResult = null, bool hasCancel = true, bool locale = true, string popupTag = null, string acceptTxtBtn = null, string cancelTxtBtn = null, bool hasClose = true)
		{
			if( !string.IsNullOrEmpty(popupTag) ) {
				this.ClosePopup<PopupGeneric> (popupTag);
			}

			this.OpenPopup<PopupGeneric>(p => 
			{
				p.Init (locale ? Locales.GetInstance ().Get (title) : title, 
						locale ? Locales.GetInstance ().Get (message) : message,
						2,
						acceptTxtBtn,
						cancelTxtBtn );
				p.buttonAccept.OnTouched = _ => 
				{
					if( onResult != null ) {
						onResult (PopupGeneric.ResultCode.Accept);
					}
					p.Close ();
				};
				if( hasCancel ) {
					p.buttonCancel.OnTouched = _ =>
					{
						if( onResult != null ) {
							onResult ( PopupGeneric.ResultCode.Cancel );
						}
						p.Close ();
					};
				} else {
					p.buttonCancel.SetActive ( false );
					p.buttonAccept.transform.localPosition = new Vector2 (0, p.buttonAccept.transform.localPosition.y);
				}

				if (hasClose)
				{
					p.buttonClose.OnTouched = _ =>
					{
						if (onResult != null)
						{
							onResult (PopupGeneric.ResultCode.Close);
						}
						p.Close ();
					};
				} else {
					p.buttonClose.SetActive(false);
				}
			}, null, popupTag);
		}

		/// <summary>
		/// Cancel and close are hidden, so the accept button is the only way out and it calls
		/// onRetry.
		/// </summary>
		protected virtual void ShowErrorDialog(Action onRetry, string title, string message, bool locale = true, string popupTag = null)
		{
			ShowDialog( title, message, (result => 
			{
				onRetry();
			}), false, locale, popupTag, null, null, false);
		}

		public void CloseDialog (string popupTag)
		{
			if (!string.IsNullOrEmpty (popupTag))
			{
				this.ClosePopup<PopupGeneric> (popupTag);
			}
		}

		/// <summary>
		/// Defines no Equals override, so List.Contains and Remove in LoadPopupAsync compare by
		/// reference, and each load matches only its own tag.
		/// </summary>
		protected class PopupTag
		{
			public readonly Type PopupType;
			public readonly string Tag;

			public PopupTag (Type popupType, string tag)
			{
				PopupType = popupType;
				Tag = tag;
			}
		}

		public delegate void OnPopupVisibilityChangedDelegate (Popup p, bool visible);
	}
}
