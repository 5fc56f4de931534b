/*
 * Shows announcements one at a time as a popup of type T, with an optional speaker sprite, a
 * background dim, a delayed sound and an automatic close. Callers use the static Speak methods.
 * While a T popup is open, the message waits in a static queue; otherwise SpeakNow fires
 * OnStartShow, waits ShowDelay on the scene and opens the popup, whose Init copies the message in.
 * IntroTween then plays the sound, calls OnOpen and schedules Close after LifeTime, and OnDie
 * passes the next queued message to SpeakNow before calling OnClose.
 */
using TaldaRio.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
    public class Announcer<T> : Popup where T : Announcer<T>
    {
        /// <summary>
        /// Bundle of everything one announcement needs, held in readonly fields so it can wait in
        /// the queue and be shown later unchanged.
        /// </summary>
        public struct EPendingMessage
        {
            public readonly string Message;
            public readonly string Audio;
            public readonly float AudioVolume;
            public readonly float ShowDelay;
            public readonly float LifeTime;
            public readonly bool ShowDude;
            public readonly bool ApplyDim;
            public readonly bool EatInput;
            public readonly Transform SpeakerPosition;
            public readonly Action OnStartShow;
            public readonly Action<Announcer<T>> OnOpen;
            public readonly Action<Announcer<T>> OnClose;

            public EPendingMessage(string message, string audio, float audioVolume, float showDelay, float lifeTime, bool showDude, bool applyDim, bool eatInput, Transform speakerPosition, Action onStartShow, Action<Announcer<T>> onOpen, Action<Announcer<T>> onClose)
            {
                Message = message;
                Audio = audio;
                AudioVolume = audioVolume;
                ShowDelay = showDelay;
                LifeTime = lifeTime;
                ShowDude = showDude;
                ApplyDim = applyDim;
                EatInput = eatInput;
                SpeakerPosition = speakerPosition;
                OnStartShow = onStartShow;
                OnOpen = onOpen;
                OnClose = onClose;
            }
        }

        private tk2dSprite spriteDude;
        private Transform speakerPanel;
        private Label labelMessage;
        /// <summary>
        /// Static in a generic class, so each closed type T has its own queue shared by all its
        /// instances; messages wait here while a T popup is open.
        /// </summary>
        private static Queue<EPendingMessage> pendingMessages = new Queue<EPendingMessage>();

        /// <summary>
        /// Set by Init; IntroTween and OnDie read it later for the audio, the lifetime and the
        /// callbacks.
        /// </summary>
        public EPendingMessage Message
        {
            get;
            private set;
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            this.spriteDude = GetChildSprite("SpriteDude");
            this.labelMessage = GetChildPsLabel("LabelMessage");
            this.speakerPanel = GetChildTransform("SpeakerPanel");
        }

        /// <summary>
        /// Called from the OpenPopupGame callback once the popup exists; copies the dim and input
        /// flags onto the popup. The speaker panel moves only when SpeakerPosition is set,
        /// otherwise it keeps its layout position.
        /// </summary>
        public void Init(EPendingMessage message)
        {
            Message = message;

            if (labelMessage)
            {
                labelMessage.text = Message.Message;
            }

            applyDim = Message.ApplyDim;
            EatInput = Message.EatInput;
            if (Message.SpeakerPosition) {
                speakerPanel.position = Message.SpeakerPosition.position;
            }
            spriteDude.SetActive(Message.ShowDude);
        }

        /// <summary>
        /// Returns true for every position, whatever its coordinates.
        /// </summary>
        protected override bool CheckOutside(Vector2 pos)
        {
            return true;
        }

        protected override void AddDim()
        {
            // Stays true until the dim fade-in below finishes.
            this.isOpening = true;

            // Each colour channel is 10/255, about 0.04, with alpha 0.6, giving a near-black
            // translucent veil.
            var WINDOW_DIM_COLOR = new Color(10f / 255f, 10f / 255f, 10f / 255f, 0.6f);

            // create dim
            var texDimColor = new Texture2D(1, 1);
            texDimColor.SetPixel(0, 0, WINDOW_DIM_COLOR);
            texDimColor.Apply();
            Dim = new GameObject("DimFade");
            Dim.transform.parent = transform;
            var dim = Dim.AddComponent<SpriteRenderer>();
            var dimRect = new Rect(0, 0, texDimColor.width, texDimColor.height);
            // A pixels-per-unit of 1 makes the 1x1 texture one world unit wide, so the localScale
            // below sizes it to Cam.ScreenExtents width by height.
            var dimSprite = Sprite.Create(texDimColor, dimRect, new Vector2(0.5f, 0.5f), 1);
            dim.sortingLayerName = spriteDude.GetComponent<Renderer>().sortingLayerName;
            // One below defaultZ on the speaker sprite's sorting layer, so the dim draws behind
            // the popup.
            dim.sortingOrder = this.defaultZ - 1;
            dim.material.mainTexture = texDimColor;
            dim.sprite = dimSprite;
            // Alpha starts at 0; the fade-in action below raises it.
            var c = dim.color;
            c.a = 0f;
            dim.color = c;
            Dim.transform.position = new Vector3(0, 0, -1);
            Dim.transform.localScale = new Vector3(Cam.ScreenExtents.width,
                Cam.ScreenExtents.height, 1);

            //fade in black dim
            var dimnode = Dim.AddComponent<Node>();
            // The fade-in length reuses the outro duration.
            var actionBlack = new NodeActionFadeIn(OutroAnimationDuration);
            dimnode.RunAction(actionBlack);
            actionBlack.OnFinish(a => this.isOpening = false);
        }

        public override void IntroTween()
        {
            base.IntroTween();

            // A sound needs a non-empty key and a positive volume; Speak defaults audio to null,
            // so by default nothing plays.
            if (!String.IsNullOrEmpty(Message.Audio) && Message.AudioVolume > 0)
            {
                RunAction(new NodeActionDelay(0.8f).OnFinish((a) =>
                {
                    // Skips the sound if the popup began closing during the 0.8 second wait, for
                    // example when LifeTime is under 0.8.
                    if (!IsClosing)
                    {
                        var audioResult = AudioManager.ParseSoundKey(Message.Audio);
                        PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound(audioResult.First, audioResult.Second, Message.AudioVolume, true);
                    }
                }));
            }

            if (Message.OnOpen != null)
            {
                Message.OnOpen(this);
            }

            // Auto-close timer: with the default lifeTime of 2, the popup closes two seconds after
            // its intro starts.
            RunAction(new NodeActionDelay(Message.LifeTime).OnFinish((a) => Close()));
        }

        private bool outroIsDestroyed = false;
        public override void OutroTween()
        {
            // Registered before the base outro runs, so the flag becomes true once OnPreDestroy
            // fires.
            OnPreDestroy += (Popup p) => { outroIsDestroyed = true; };
            base.OutroTween();
        }

        protected override void OnDie()
        {
            // The next queued message is started before OnClose runs for this one.
            if (pendingMessages.Count > 0)
            {
                SpeakNow(pendingMessages.Dequeue());
            }

            if (Message.OnClose != null)
            {
                Message.OnClose(this);
            }

            base.OnDie();
        }

        /// <summary>
        /// Defaults: volume 0.5, no delay, a two-second lifetime, with the speaker, dim and input
        /// capture all on.
        /// </summary>
        public static void Speak(string message, string audio = null, float audioVolume = 0.5f, float showDelay = 0, float lifeTime = 2, bool showDude = true, bool applyDim = true, bool eatInput = true, Transform speakerPosition = null, Action onStartShow = null, Action<Announcer<T>> onOpen = null, Action<Announcer<T>> onClose = null)
        {
            Speak(new EPendingMessage(message, audio, audioVolume, showDelay, lifeTime, showDude, applyDim, eatInput, speakerPosition, onStartShow, onOpen, onClose));
        }

        /// <summary>
        /// Messages are dropped when there is no game scene. Example: two quick Speak calls show
        /// the first and queue the second until the first popup dies.
        /// </summary>
        public static void Speak(EPendingMessage msg)
        {
            var gc = GameController.Instance;
            if (gc && gc.CurrentScene && gc.CurrentScene.IsGame)
            {
                if (gc.CurrentScene.IsPopupOpen<T>())
                {
                    pendingMessages.Enqueue(msg);
                }
                else
                {
                    SpeakNow(msg);
                }
            }
        }

        private static void SpeakNow(EPendingMessage msg)
        {
            var gc = GameController.Instance;

            if (gc && gc.CurrentScene && gc.CurrentScene.IsGame)
            {
                // OnStartShow fires before the ShowDelay wait, not when the popup appears.
                if (msg.OnStartShow != null)
                {
                    msg.OnStartShow();
                }

                if (msg.ShowDelay > 0)
                {
                    // The delay runs on the scene node, and CurrentScene is read again when it
                    // finishes.
                    gc.CurrentScene.RunAction(new NodeActionDelay(msg.ShowDelay).OnFinish((a) =>
                    {
                        SpeakNowInternal(msg, gc.CurrentScene, ProjectSettings.GetParentName());
                    }));
                }
                else
                {
                    SpeakNowInternal(msg, gc.CurrentScene, ProjectSettings.GetParentName());
                }
            }
        }

        private static void SpeakNowInternal(EPendingMessage msg, Scene currentScene, string gameName)
        {
            // Closes any open T popup before the new one opens.
            currentScene.ClosePopup<T>();
            currentScene.OpenPopupGame<T>((p) =>
            {
                // Init runs only if a popup was actually returned.
                if (p)
                {
                    p.Init(msg);
                }
            });
        }
    }
}
