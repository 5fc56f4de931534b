/*
 * Holds four NodeAction types that fade the alpha of a tk2dSprite or a tk2dTextMesh over the
 * action's duration. Each one fetches its component in FetchNodeProperties and keeps it in a
 * field. On every PerformActionLogic it evaluates the interpolator from 0 to 1 at Percent and
 * writes the result as alpha. The fade-out types subtract that value from 1. Only alpha changes;
 * the colour's RGB is kept.
 */
using UnityEngine;

namespace TaldaRio
{
    #region actions

    public class NodeActionSpriteFadeIn : NodeAction
    {
        private tk2dSprite mesh;

        /// <summary>
        /// The duration and optional interpolator are passed straight to NodeAction.
        /// </summary>
        public NodeActionSpriteFadeIn(float duration, Interpolator interpolator = null)
            : base(duration, interpolator)
        {
        }

        protected override void FetchNodeProperties()
        {
            // The cached sprite is reused on every update; PerformActionLogic relies on it being
            // set here.
            mesh = GameObject.GetComponent<tk2dSprite>();
        }

        protected override void PerformActionLogic()
        {
            // Example: if Eval returns 0.25, alpha becomes 0.25.
            var opacity = Interpolator.Eval(0f, 1f, Percent);
            // Color is a struct, so the copy is changed and then written back; editing
            // mesh.color.a directly would not compile.
            var c = mesh.color;
            c.a = opacity;
            mesh.color = c;
        }
    }

    public class NodeActionSpriteFadeOut : NodeAction
    {
        private tk2dSprite mesh;

        public NodeActionSpriteFadeOut(float duration, Interpolator interpolator = null)
            : base(duration, interpolator)
        {
        }

        protected override void FetchNodeProperties()
        {
            mesh = GameObject.GetComponent<tk2dSprite>();
        }

        protected override void PerformActionLogic()
        {
            // Example: if Eval returns 0.25, alpha becomes 0.75, falling to 0 as Eval reaches 1.
            var opacity = 1f - Interpolator.Eval(0f, 1f, Percent);
            var c = mesh.color;
            c.a = opacity;
            mesh.color = c;
        }
    }

    public class NodeActionTextFadeIn : NodeAction
    {
        private tk2dTextMesh textMesh;

        public NodeActionTextFadeIn(float duration, Interpolator interpolator = null)
            : base(duration, interpolator)
        {
        }

        protected override void FetchNodeProperties()
        {
            textMesh = GameObject.GetComponent<tk2dTextMesh>();
        }

        protected override void PerformActionLogic()
        {
            // The same 0 to 1 evaluation as the sprite fade-in, applied to the text colour.
            var opacity = Interpolator.Eval(0f, 1f, Percent);
            var c = textMesh.color;
            c.a = opacity;
            textMesh.color = c;
        }
    }

    public class NodeActionTextFadeOut : NodeAction
    {
        private tk2dTextMesh textMesh;

        public NodeActionTextFadeOut(float duration, Interpolator interpolator = null)
            : base(duration, interpolator)
        {
        }

        protected override void FetchNodeProperties()
        {
            textMesh = GameObject.GetComponent<tk2dTextMesh>();
        }

        protected override void PerformActionLogic()
        {
            // Inverted, as in the sprite fade-out: an Eval of 1 leaves the text fully transparent.
            var opacity = 1f - Interpolator.Eval(0f, 1f, Percent);
            var c = textMesh.color;
            c.a = opacity;
            textMesh.color = c;
        }
    }


    #endregion
}
