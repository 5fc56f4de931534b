/*
 * Gives each popup subclass T a static Show that opens a unique T on the current scene, if one
 * exists.
 */
using UnityEngine;

namespace TaldaRio
{
    public class PopupFactotry<T> : Popup where T:PopupFactotry<T>
    {
        public static void Show()
        {
            Scene scene = GameController.GetCurrentScene();
            if(scene)
            {
                scene.OpenPopupUnique<T>();
            }
        }
    }
}
