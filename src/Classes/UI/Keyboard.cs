/*
 * Wraps Unity's TouchScreenKeyboard behind static calls that open one native keyboard at a time on
 * a persistent singleton and report the outcome through callbacks. Input stores the completion and
 * per-edit callbacks on the instance, opens the keyboard and starts WaitForKeyboard, which polls
 * each frame, forwards text changes and finally reports Submit with the text or Cancel with an
 * empty string. The numeric helpers add parsing and range checks on top of Input, and Close ends a
 * session early with ForcedClose. While isOpen is set, a further Input call only logs and returns.
 */
using System;
using System.Collections;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI {
    public class Keyboard : PersistentSingleton<Keyboard, HideInHierarchy> {
        bool isOpen = false;
        public bool IsOpen {
            get {
                return isOpen;
            }
        }

        /// <summary>
        /// WrongInput is produced only by the numeric helpers, when parsing or the range check
        /// fails.
        /// </summary>
        public enum KeyboardReturnType
        {
            Submit,
            Cancel,
            ForcedClose,
            WrongInput
        }

        /// <summary>
        /// Only Submit results are range-checked: with min 1 and max 10, typing 12 reports
        /// (WrongInput, -1), while Cancel and ForcedClose pass through unchanged.
        /// </summary>
        public static void InputNumbersRange(int? numbers, int min, int max, Action<KeyboardReturnType, int> onCompleted, Action<int> onInput = null, bool secure = false, bool alert = false) {
            InputNumbers(numbers, (res, i) => {
                if (KeyboardReturnType.Submit == res && !i.InRange(min, max)) {
                    res = KeyboardReturnType.WrongInput;
                    i = -1;
                }
                onCompleted(res, i);
            }, onInput, secure, alert);
        }

        /// <summary>
        /// A null starting value opens the keyboard with empty text.
        /// </summary>
        public static void InputNumbers(int? numbers, Action<KeyboardReturnType, int> onCompleted, Action<int> onInput = null, bool secure = false, bool alert = false) {
            Input(
                (numbers.HasValue ? numbers.Value.ToString() : string.Empty), 
                (res, s) => {
                    var newRes = res;
                    int result = -1;
                    try {
                        // Non-submit results give -1; Convert.ToInt32 throws on empty or
                        // non-numeric text and on values beyond int range, and any such throw
                        // turns Submit into WrongInput.
                        result = newRes == KeyboardReturnType.Submit ? Convert.ToInt32(s) : -1;
                    }
                    catch (Exception) {
                        newRes = KeyboardReturnType.WrongInput;
                        result = -1;
                    }
                    finally {
                        // The finally block makes sure onCompleted is called once whichever path
                        // the parse took.
                        onCompleted(newRes, result);
                    }
                },
                (s) => {
                    // Text that does not parse, such as an empty field after deleting every digit,
                    // is skipped without calling onInput.
                    try {
                        onInput(Convert.ToInt32(s));
                    } catch (Exception) {}
                }, 
                TouchScreenKeyboardType.NumberPad, false, false, secure, alert
            );
        }

        public static void InputEmail(string text, Action<KeyboardReturnType, string> onCompleted, Action<string> onInput = null, bool secure = false, bool alert = false) {
            Input(text, onCompleted, onInput, TouchScreenKeyboardType.EmailAddress, false, false, secure, alert);
        }

        public static void InputPassword(string text, Action<KeyboardReturnType, string> onCompleted, Action<string> onInput = null, bool alert = false) {
            Input(text, onCompleted, onInput, TouchScreenKeyboardType.Default, false, false, true, alert);
        }

        public static void Input(string text, Action<KeyboardReturnType, string> onCompleted, Action<string> onInput = null, 
            TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, 
                                bool autocorrection = false,  bool multiline = false, bool secure = false, bool alert = false) {

            DebugUtils.Assert(onCompleted != null, "Keyboard requires an onCompleted callback.");
            // Callbacks and keyboard are stored only when no session is open; otherwise the
            // request is dropped and nothing calls its onCompleted.
            if (!PersistentSingleton<Keyboard, HideInHierarchy>.Instance.IsOpen) {
                PersistentSingleton<Keyboard, HideInHierarchy>.Instance.onCompleted = onCompleted;
                PersistentSingleton<Keyboard, HideInHierarchy>.Instance.onInput = onInput;
                PersistentSingleton<Keyboard, HideInHierarchy>.Instance.keyboard = TouchScreenKeyboard.Open(text, keyboardType, autocorrection, multiline, secure, alert);
                PersistentSingleton<Keyboard, HideInHierarchy>.Instance.StartCoroutine(PersistentSingleton<Keyboard, HideInHierarchy>.Instance.WaitForKeyboard());
            }
            else {
                PSLog.D(CommonLogCategories.UI).Invoke(PSLog.Format(CommonLogCategories.UI, "Keyboard already open"));
            }
        }

        /// <summary>
        /// Reports ForcedClose to any pending onCompleted and clears it, so WaitForKeyboard will
        /// not report the same session again; isOpen is cleared whether or not a keyboard was open.
        /// </summary>
        public static void Close() {
            if (PersistentSingleton<Keyboard, HideInHierarchy>.Instance.onCompleted != null) {
                PersistentSingleton<Keyboard, HideInHierarchy>.Instance.onCompleted(KeyboardReturnType.ForcedClose, string.Empty);
                PersistentSingleton<Keyboard, HideInHierarchy>.Instance.onCompleted = null;
            }
            if (PersistentSingleton<Keyboard, HideInHierarchy>.Instance.IsOpen && PersistentSingleton<Keyboard, HideInHierarchy>.Instance.keyboard != null) {
                PersistentSingleton<Keyboard, HideInHierarchy>.Instance.keyboard.active = false;
            }
            else {
                PSLog.D(CommonLogCategories.UI).Invoke(PSLog.Format(CommonLogCategories.UI, "Keyboard already closed"));
            }
            PersistentSingleton<Keyboard, HideInHierarchy>.Instance.isOpen = false;
        }

        /// <summary>
        /// Per-session callbacks set by Input; onCompleted is cleared after it fires so each
        /// session reports once.
        /// </summary>
        Action<KeyboardReturnType, string> onCompleted = null;
        Action<string> onInput = null;

        TouchScreenKeyboard keyboard;
        IEnumerator WaitForKeyboard() {
            // StartCoroutine runs this up to the first yield straight away, so isOpen is already
            // true when Input returns.
            isOpen = true;
            string oldText = string.Empty;
            while (keyboard != null && !keyboard.done && !keyboard.wasCanceled) {
                // oldText starts empty, so non-empty starting text is reported to onInput on the
                // first frame.
                if (keyboard != null && onInput != null && !keyboard.text.Equals(oldText)) {
                    onInput(keyboard.text);
                    oldText = keyboard.text;
                }
                yield return null;
            }
            if (onCompleted != null) {
                // Submit with the text only when the keyboard finished as done; a cancelled or
                // null keyboard reports Cancel with an empty string.
                onCompleted(keyboard != null && keyboard.done ? KeyboardReturnType.Submit : KeyboardReturnType.Cancel, 
                   keyboard == null || !keyboard.done ? string.Empty 
                    : keyboard.text);
                onCompleted = null;
            }
            isOpen = false;
        }

        protected override void OnAppQuit() {
            base.OnAppQuit();
        }
    }
}
