/*
 * Stencil component for a sprite: on top of the base setup, it marks the CustomShader dirty
 * whenever the tk2d sprite on the same object changes, and removes that subscription on destroy.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Shaders
{
    public class StencilContent : StencilShader
    {
        public bool OutlineIsTransparent;

        private tk2dBaseSprite sprite;
        protected override void Awake()
        {
            base.Awake();
            sprite = GetComponent<tk2dBaseSprite>();
            if (sprite != null)
            {
                sprite.OnSpriteChanged += this.RefreshCustomParams;
            }
        }

        protected void OnDestroy()
        {
            if (sprite != null)
            {
                sprite.OnSpriteChanged -= this.RefreshCustomParams;
            }
        }
    }
}
