/*
 * Exposes the text, fill color and outline color of the text mesh on the same object, and routes
 * the colors through shader parameters when a custom shader with a preset is attached. OnAwake
 * calls Init, which caches the mesh and shader and then finds or creates the "_fontColor" and
 * "_secondColor" parameters. Color reads and writes use those parameters first and fall back to
 * the mesh color.
 */
using UnityEngine;

namespace TaldaRio
{
    public class Label : Node
    {
        public bool CreateCustomParams=true;
        
        public string text
        {
            get
            {
                return currentTextMesh != null ? currentTextMesh.text : string.Empty;
            }
            set
            {
                // The setter fetches the mesh again when none is cached, so text assigned before
                // OnAwake still reaches it; the getter does not fetch, and returns an empty string
                // instead.
                if (currentTextMesh == null)
                {
                    currentTextMesh = GetComponent<tk2dTextMesh>();
                }
                if (currentTextMesh != null)
                {
                    currentTextMesh.text = value;
                }
            }
        }

        public Color color
        {
            get
            {
                if (fontColor != null)
                {
                    return fontColor.ColorVal;
                }
                else if (currentTextMesh != null)
                {
                    return currentTextMesh.color;
                }
                // Cyan is returned only when there is neither a font color parameter nor a text
                // mesh.
                return Color.cyan;
            }
            set
            {
                if (fontColor != null)
                {
                    fontColor.ColorVal = value;
                }
                else if (currentTextMesh != null)
                {
                    currentTextMesh.color = value;
                }
            }
        }

        public Color outlineColor
        {
            get
            {
                return secondColor != null ? secondColor.ColorVal : Color.cyan;
            }
            set
            {
                if (secondColor != null)
                {
                    secondColor.ColorVal = value;
                }
            }
        }

        tk2dTextMesh currentTextMesh;
        CustomShader customShader;
        ShaderPreset preset;
        CustomShader.CustomParam fontColor;
        CustomShader.CustomParam secondColor;

        protected override void OnAwake()
        {
            base.OnAwake();
            Init();
        }

        void Init()
        {
            currentTextMesh = GetComponent<tk2dTextMesh>();
            customShader = GetComponent<CustomShader>();

            // On this early return fontColor and secondColor stay null, so color goes straight to
            // the mesh and setting outlineColor has no effect.
            if (customShader == null || !CreateCustomParams || customShader.Preset == null)
            {
                return;
            }

            preset = customShader.Preset;
            CustomShader.CustomParam fontColorPreset = preset.GetCustomParam("_fontColor");
            Color defaultFontColor = (fontColorPreset != null) ? fontColorPreset.ColorVal : Color.cyan;
            // An existing parameter is reused, which keeps its current value; a missing one is
            // created with the preset's color, or cyan if the preset has none.
            fontColor = (customShader.HasParam("_fontColor") == false) ? customShader.SetParam(new CustomShader.CustomParam("_fontColor", CustomShader.ParamType.Color, defaultFontColor)) : customShader.GetParam("_fontColor");

            CustomShader.CustomParam secondColorPreset = preset.GetCustomParam("_secondColor");
            // The outline color falls back to grey instead of cyan.
            Color defaultSecondColor = (secondColorPreset != null) ? secondColorPreset.ColorVal : Color.grey;
            secondColor = (customShader.HasParam("_secondColor") == false) ? customShader.SetParam(new CustomShader.CustomParam("_secondColor", CustomShader.ParamType.Color, defaultSecondColor)) : customShader.GetParam("_secondColor");
        }
    }
}
