/*
 * Stencil component that also passes an alpha cutoff to the shader as _AlphaCutoff, clamped to
 * 0..1. It is set after the base call, which provides the shader field it needs.
 */
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Shaders
{
    public class StencilSurface : StencilShader
    {
        public float AlphaCutOff;

        protected CustomShader.CustomParam alphaCutOffParam;

        public override void UpdateCustomParams()
        {
            base.UpdateCustomParams();
            AlphaCutOff = Mathf.Clamp01(AlphaCutOff);
            if (alphaCutOffParam == null)
            {
                alphaCutOffParam = shader.SetParam(new CustomShader.CustomParam("_AlphaCutoff", CustomShader.ParamType.Float, AlphaCutOff));
            }
            alphaCutOffParam.FloatVal = AlphaCutOff;
        }	
    }
   
}
