/*
 * Routes touch and mouse input to the top-most open UI container and from there to its child
 * widgets. Open containers live in a shared list kept sorted so the last entry is the top-most,
 * and EnableInput adds or removes a container and resorts the list. Each frame OnUpdate asks
 * CheckInputs whether input is blocked or covered by a container above. HandleInput then builds
 * one InputData from the touch or mouse, resets the shared breakInputChain flag and offers the
 * event to the children before the container's own touch hooks. Scene-level input blocking is
 * forwarded to the current scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TaldaRio;
using TaldaRio.Extensions;
using static TaldaRio.UI.UITypes;

namespace TaldaRio {
    public class WidgetContainer : Node
    {
        public const int CONTAINER_ODER_DEFAULT = 0;
        public const int CONTAINER_ODER_CHAT    = 10;

        public static bool InputBlocked { get {
            return CurrentScene == null || CurrentScene.IsInputBlocked || !CurrentScene.IsSceneReady || AdminMenu.IsShowing();
            } }

        [Header("WidgetContainer: Container behaviour")]
        ///<summary>Eat input when we are the top most container</summary>
        public bool EatInput = true;
        ///<summary>Always on top, will ensure that we are always over all other containers on the screen.</summary>
        public bool AlwaysOnTop = false;

        /// <summary>Global flag to indicate that we can not pass any more input since someone has handled it.</summary>
        [HideInInspector]
        public static bool breakInputChain = false;

        private static ContainerSorter containerSorter = new ContainerSorter();

        /// <summary>Sorter for the sort after sorting order.</summary>
		private class ContainerSorter : IComparer<WidgetContainer> {
			/// <summary>
			/// Sorts ascending so the top-most container ends up last. Containers with AlwaysOnTop
			/// sort after all others, and within the same group a lower GetContainerSortingOrder
			/// comes first. For example, a normal container with order 10 sorts before an
			/// AlwaysOnTop one with order 0. A null entry sorts before the other argument.
			/// </summary>
			public int Compare (WidgetContainer a, WidgetContainer b) {
                if (a == null || b == null)
                    return a == null ? -1 : 1;
				if (a.AlwaysOnTop == b.AlwaysOnTop) {
					return a.GetContainerSortingOrder().CompareTo(b.GetContainerSortingOrder());
				} else {
					return (a.AlwaysOnTop && !b.AlwaysOnTop) ? 1 : -1;
				}
			}
		}

        ///<summary>Defines the containers sorting order. If AlwaysOnTop, these will override any other computed sorting order.</summary>
        public virtual int GetContainerSortingOrder() {
            return CONTAINER_ODER_DEFAULT;
        }

        public static void SortContainers() {
            openWidgetContainers.Sort(containerSorter);
        }

        public void EnableInput (bool enable) {
            var sortContainers = false;

            if (enable) {
                sortContainers = openWidgetContainers.AddUnique(this);
            } else {
                sortContainers = openWidgetContainers.Remove(this);
            }

            // The list is resorted only when AddUnique or Remove returns true.
            UpdateSortingOrder();

            if (sortContainers) {
                SortContainers();
            }
        }

        public virtual bool CheckInputs() {
            if (Application.isPlaying && GameController.Instance != null && GameController.Instance.BlockInputForAd || InputBlocked) {
                return false;
            }
            
            if (openWidgetContainers.Count == 0 || Traveler.IsTraveling) {
                return false;
            }

            WidgetContainer container = null;

            // Walks from the top-most container down, and reaching this container means nothing
            // above it blocked. Any container above it with EatInput set swallows the input. A
            // container that is not in the list at all is blocked by any eating container.
            for (var i = openWidgetContainers.Count - 1; i >= 0; i--) {
                container = openWidgetContainers[i];

                if (this == container) {
                    break;
                } else {
                    if (container.EatInput) {
                        return false;
                    }
                }
            }

            return true;
        }

        public virtual bool OnBackButtonPressed() {
            return false;
        }

        protected override void OnAwake() {
            base.OnAwake(); 
            
            // Registers for prioritised updates, and GetUpdateOrder feeds the container sorting
            // order into that ordering.
            GameController.RegisterUpdateCallbackPriotity(this);
        }

        public override int GetUpdateOrder() {
            return GetContainerSortingOrder();
        }

        protected virtual void OnTouchBegan(InputData input) { }

        protected virtual void OnTouchEnded(InputData input) { }

        protected virtual void OnTouchMoved(InputData input) { }

        protected override void OnUpdate() {
            base.OnUpdate();

            try {
                if (!CheckInputs()) {
                    return;
                }
            } finally {
                
            }

            HandleInput();
        }

        protected virtual List<IInputHandler> GetInputWidgetList() {
            // Collects handlers one level below this object plus the scene's processors and sorts
            // them highest input order first. This object's own Widget is appended last, so the
            // children get the first chance.
            var inputList = GetAllChildrenInputProcessors(gameObject, 1);
            inputList.AddRange(CurrentScene.GetInputProcessors());

            inputList.Sort (Widget.widgetInputSorter);

            var widget = GetComponent<Widget>();
            if (widget != null) {
                inputList.Add(widget);
            }

            return inputList;
        }

        protected virtual bool HandleChildrenInput(InputData inputData) {
            var list = GetInputWidgetList();

            if (list != null && list.Count > 0) {
                // Stops at the first handler that handles a held press. A release is never stopped
                // early, so every handler in the list sees it and can end its touch.
                for (var i = 0; i < list.Count; i++) {
                    if (list[i].HandleInput(inputData) && inputData.IsHeld) {
                        return true;
                    }
                }
            }

            return false;
        }

        private static InputData GenerateMobileInputData () {
            var data = default(InputData);

            if (Input.touchCount > 0) {
                var touch = Input.GetTouch(0);
                // Only the first touch is used, and only in the Began, Moved or Ended phase. Any
                // other phase leaves the result null, so GenerateInputData falls back to the
                // mouse.
                if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Ended) {
                    data = new InputData () {
                        WorldPos = Camera.main.ScreenToWorldPoint(touch.position),
                    };

                    data.TouchPos = new Vector2(data.WorldPos.x, data.WorldPos.y);
                    data.IsHeld = (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved);
                    data.IsDown = touch.phase == TouchPhase.Began;
                    data.IsUp = touch.phase == TouchPhase.Ended;
                    data.touch = touch;
                }
            }

            return data;
        }

        private static InputData GenerateDesktopInputData () {
            var data = default(InputData);

            var heldDown = Input.GetMouseButton(0);
            var released = Input.GetMouseButtonUp(0);

            // Data exists only while the left button is down or on the frame it is released.
            // IsDown is true only on the press frame.
            if (heldDown || released) {
                data = new InputData () {
                    WorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition)
                };

                data.TouchPos = new Vector2(data.WorldPos.x, data.WorldPos.y);
                data.IsHeld = heldDown;
                data.IsDown = Input.GetMouseButtonDown(0);
                data.IsUp = released;
            }

            return data;
        }

        public static InputData GenerateInputData () {
            try {
                // Touch takes priority over the mouse. Any exception while building the data is
                // logged and yields null, which HandleInput treats as no input this frame.
                return GenerateMobileInputData() ?? GenerateDesktopInputData();
            } catch (Exception ex) {
                Debug.LogErrorFormat("Failed to generate input data: {0}", ex);
                Debug.LogException(ex);
                return null;
            }
        }

        protected virtual void HandleInput() {
            var inputData = GenerateInputData();
            if (inputData == null) {
                return;
            }

            // The shared flag is reset before each dispatch so that a break from the previous
            // frame does not block this one.
            breakInputChain = false;
            // Held input goes to the children first. If none takes it, a press becomes
            // OnTouchBegan and a continued hold becomes OnTouchMoved. A release reaches
            // OnTouchEnded only if no child reports handling it.
            if (inputData.IsHeld) {
                if (!HandleChildrenInput(inputData)) {
                    if (inputData.IsDown) {
                        OnTouchBegan(inputData);
                    } else {
                        OnTouchMoved(inputData);
                    }
                }
            } else if (inputData.IsUp) {
                if (!HandleChildrenInput(inputData)) {
                    OnTouchEnded(inputData);
                }
            }
        }

        public void BlockInputMutex() {
            var currentScene = CurrentScene;
            currentScene.Map(scene => {
                scene.BlockInputMutex();
            });
        }

        public void UnblockInputMutex() {
            var currentScene = CurrentScene;
            currentScene.Map(scene => {
                scene.UnblockInputMutex();
            });
        }

        public void BlockInput() {
            BlockInput(1f);
        }

        public virtual void BlockInput(float blockTime) {
            CurrentScene.Map(scene => {
                scene.BlockInput(blockTime);
            });
        }
    }
}
