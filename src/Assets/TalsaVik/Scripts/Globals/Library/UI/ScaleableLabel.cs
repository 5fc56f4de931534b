/*
 * Rescales a tk2d text mesh whenever its text changes, so the new string fits the box the starting
 * text filled at the starting scale. Awake records that box and scale and registers for
 * GameController update callbacks, and OnDestroy undoes the registration. Start disables the
 * component when there is no mesh or no text, and CanUpdate passes that state on.
 */
using static TaldaRio.UI.UITypes;
using UnityEngine;

namespace TaldaRio
{
    public class ScaleableLabel : MonoBehaviour, IUpdateHandler
    {
        private tk2dTextMesh textMesh;
        private string oldText;
        private Bounds initialBounds;
        private Vector2 initialScale;
        private float initialAspectRatio;


        public bool InitialScaleIsMin = true;

        private void Awake()
        {
            textMesh = GetComponent<tk2dTextMesh>();
            if (textMesh != null && textMesh.text != null)
            {
                // The reference box comes from whatever text the mesh holds at Awake, so every
                // later string is fitted to it.
                initialBounds = textMesh.GetEstimatedMeshBoundsForString(textMesh.text);
                initialAspectRatio = initialBounds.size.x / initialBounds.size.y;
                initialScale = textMesh.scale;
            }

            GameController.RegisterUpdateCallback(this, false);
        }

        private void Start()
        {
            enabled = textMesh != null && textMesh.text != null;
        }

        private void OnDestroy()
        {
            GameController.UnregisterUpdateCallback(this);
        }

        public void HandleUpdate()
        {
            if (textMesh != null && textMesh.text != null && textMesh.text != oldText)
            {
                // oldText starts null, so the first update with text always rescales; after that
                // the work repeats only when the text differs.
                oldText = textMesh.text;

                // First set the initial scale, we need to get the estimated bounds at the initial size
                textMesh.scale = initialScale;

                // Get the estimated bounds of the new string
                Bounds newBounds = textMesh.GetEstimatedMeshBoundsForString(textMesh.text);

                // Compute the aspect ratio of the new bounds. 
                // If it is wider than the original ratio we scale based 
                // on the height, otherwise we scale based on the width.
                float newBoundsAspectRatio = newBounds.size.x / newBounds.size.y;
                float size;
                float ratioCompareSize = 0;
                // Both branches give size equal to the starting width and ratioCompareSize equal
                // to the starting height, e.g. 100 and 20 for a 100x20 box.
                if (initialAspectRatio < newBoundsAspectRatio)
                {
                    ratioCompareSize = initialBounds.size.y;
                    size = ratioCompareSize * initialAspectRatio;
                }
                else
                {
                    size = initialBounds.size.x;
                    ratioCompareSize = size / initialAspectRatio;
                }

                // The smaller ratio fits both axes: a 200x20 string in a 100x20 box gives min(0.5,
                // 1) = 0.5, and a zero-size axis gives 0.
                float scale = Mathf.Min((newBounds.size.x > 0) ? (size / newBounds.size.x) : 0,
                                        (newBounds.size.y > 0) ? (ratioCompareSize / newBounds.size.y) : 0);

                Vector3 newScale = new Vector3(scale * initialScale.x, scale * initialScale.y, 1.0f);

                // With the flag set the result never exceeds the starting scale, so short strings
                // keep their size instead of growing.
                if (InitialScaleIsMin)
                {
                    newScale.x = Mathf.Min(newScale.x, initialScale.x);
                    newScale.y = Mathf.Min(newScale.y, initialScale.y);
                }

                textMesh.scale = newScale;
            }
        }

        public void HandleLateUpdate()
        {

        }

        public virtual int GetUpdateOrder()
        {
            return 0;
        }

        public virtual bool CanUpdate()
        {
            return isActiveAndEnabled;
        }
    }
}
