/*
 * Error popup variant whose recover button closes an open login popup, then closes itself and
 * opens the password recovery form.
 */
namespace TaldaRio
{
    internal class PopupPasswordError : PopupError
    {
        protected override void OnAwake()
        {
            base.OnAwake();
            base.GetChildButton("ButtonRecover").OnTouched = (Button _) =>
            {
                if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsPopupOpen<PopupLogin>(null))
                {
                    PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.ClosePopup<PopupLogin>(null);
                }
                base.Close();
                base.OpenPopup<PopupPassRecover>(null, null, null);
            };
        }
    }
}
