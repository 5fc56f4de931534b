/*
 * Implements a tappable text input that opens the platform keyboard and shows the entered text in
 * a tk2dTextMesh label. OnStart captures the label's starting text and color, which serve as a
 * placeholder whenever the text is empty. The touch handlers scale the widget as press feedback. A
 * completed tap blocks input and opens the keyboard, and the keyboard's completion callback
 * unblocks input. Inside a WidgetGroup, focus moves through the group's OnChildReleased event;
 * without a group, the field takes focus itself.
 */
using UnityEngine;
using TaldaRio.UI;

namespace TaldaRio
{
    public class TextField : Widget 
    {
        public tk2dTextMesh Label;
        public Color LabelColor;
        public bool Secure;

        string originalMsg;
        Color originalColor;

        /// <summary>
        /// The text actually entered; Label.text may show the placeholder, asterisks or a shortened
        /// tail instead.
        /// </summary>
        string text = string.Empty;
        protected bool selected;
        protected bool disabled;
        protected bool focus;

        public System.Action<TextField> OnDoneDelegate;

        /// <summary>
        /// Label.maxChars as it was in OnAwake; SetText and Clear restore it.
        /// </summary>
        int labelMaxChars;

        public TextField() : base()
        {
            
        }

        protected override void OnAwake()
        {
            base.OnAwake();

            labelMaxChars = Label.maxChars;
            GameController.RegisterUpdateCallback(this);
        }

        protected override void OnStart()
        {
            base.OnStart();	

            originalMsg = Label.text;
            originalColor = Label.color;

            var group = GetComponentInParent<WidgetGroup>();
            if (group != null)
            {
                // Removing the handler before adding it keeps it from being attached twice.
                group.OnChildReleased -= OnGroupChildReleased;
                group.OnChildReleased += OnGroupChildReleased;
            }
        }
        
        public override void OnTouchBegan(UITypes.InputData input)
        {
            if (!selected && !disabled)
            {
                base.OnTouchBegan(input);
                
                // Enlarges the field toward 1.1 times DefaultScale.x as press feedback.
                var ns = new NodeActionScaleTo(0.1f, 1.1f * DefaultScale.x);
                RunAction(ns);

                selected = true;
            }
        }

        /// <summary>
        /// A move while pressed restores the scale and clears selected, so the following
        /// OnTouchEnded does nothing and the keyboard does not open.
        /// </summary>
        public override void OnTouchMoved(UITypes.InputData input)
        {	
            if (selected && !disabled)
            {
                base.OnTouchMoved(input);
                
                var ns = new NodeActionScaleTo(0.1f, 1.0f * DefaultScale.x);
                RunAction(ns);

                selected = false;
            }
        }

        /// <summary>
        /// Writes both the stored text and the shown label. Secure takes precedence over length, so
        /// a long secure entry shows only asterisks. Otherwise a string longer than maxChars shows
        /// its tail: with maxChars 10, a 15-character entry becomes "  ..." plus its last 10
        /// characters.
        /// </summary>
        void UpdateText(string s)
        {
            text = s;

            if (s.Length < 1)
            {
                Label.text = originalMsg;
            }
            else
            {
                Label.text = Secure
                             ? SecureString(s)
                             : s.Length > Label.maxChars
                             ? TooLongStringFeedback(s)
                             : s;
            }

            Label.color = originalColor;
        }

        public override void OnTouchEnded(UITypes.InputData input)
        {
            if (selected && !disabled)
            {
                base.OnTouchEnded(input);
                
                var ns = new NodeActionScaleTo(0.1f, 1.0f * DefaultScale.x);
                RunAction(ns);
                
                // Input stays blocked until the keyboard callback below calls UnblockInputMutex,
                // which it does in both the submit and the cancel branch.
                BlockInputMutex();
                
                AudioManager.GetInstance().PlaySound("btn-click", true);

                // UpdateText is passed along with the completion callback; a non-secure field asks
                // for the email keyboard layout.
                Keyboard.Input(string.Empty, (type, s) => 
                {
                    if (type == Keyboard.KeyboardReturnType.Submit)
                    {
                        UpdateText(s);

                        Label.color = text.Length < 1 ? originalColor : LabelColor;

                        var ns1 = new NodeActionScaleTo(0.1f, 1.0f * DefaultScale.x);
                        RunAction(ns1);

                        if (OnDoneDelegate != null)
                        {
                            OnDoneDelegate(this);
                        }
                    }
                    else
                    {
                        // Any return other than Submit discards the entry and shows the
                        // placeholder again.
                        Clear();
                    }

                    UnblockInputMutex();
                },
                UpdateText,
                Secure ? TouchScreenKeyboardType.Default : TouchScreenKeyboardType.EmailAddress,
                false,
                false,
                Secure);

                // With a group, the group settles focus through OnGroupChildReleased; without one,
                // this field takes focus and enables itself.
                var group = GetComponentInParent<WidgetGroup>();
                if (group != null)
                {
                    group.OnChildReleasedNotification(gameObject);
                }
                else
                {
                    focus = true;
                    enabled = true;
                }

                selected = false;
            }
        }

        protected override void OnDie()
        {
            base.OnDie();

            var group = GetComponentInParent<WidgetGroup>();
            if (group != null)
            {
                group.OnChildReleased -= OnGroupChildReleased;
            }
        }

        /// <summary>
        /// Only the first four colliders that overlap the point are compared with this object's own
        /// Collider2D.
        /// </summary>
        public override bool ContainsPoint(Vector2 point)
        {
            if (disabled)
            {
                return false;
            }

            int count = 4;

            Collider2D[] colliders = new Collider2D[count];

            int overlaps = Physics2D.OverlapPointNonAlloc(point, colliders);

            for (int colliderIndex = 0;
                 colliderIndex < overlaps;
                 colliderIndex++)
            {
                if (GetComponent<Collider2D>() == colliders[colliderIndex])
                {
                    return true;
                }
            }

            return false;
        }

        public string GetText()
        {
            return text;
        }

        /// <summary>
        /// Empty input is ignored, and null throws. The text is shown as given, without Secure
        /// masking or tail shortening, and text is read back from the label.
        /// </summary>
        public void SetText(string s)
        {
            if (s.Length < 1)
            {
                return;
            }

            Label.color = LabelColor;
            Label.text = s;
            text = Label.text;
            Label.maxChars = labelMaxChars;
        }

        public void Clear()
        {
            text = string.Empty;
            Label.text = originalMsg;
            Label.color = originalColor;
            Label.maxChars = labelMaxChars;
        }

        string TooLongStringFeedback(string str)
        {
            return "  ..." + str.Substring(str.Length - Label.maxChars);
        }

        /// <summary>
        /// Builds one asterisk per character, so "abc" becomes "***".
        /// </summary>
        static string SecureString(string str)
        {
            string repl = string.Empty;

            for (int i = 0; i < str.Length; i++)
            {
                repl += "*";
            }

            return repl;
        }

        /// <summary>
        /// Only the last released child keeps focus and stays enabled; every other field that
        /// receives this event disables itself.
        /// </summary>
        public void OnGroupChildReleased(GameObject old, GameObject last)
        {
            focus = last.Equals(gameObject);
            enabled = focus;
        }
    }
}
