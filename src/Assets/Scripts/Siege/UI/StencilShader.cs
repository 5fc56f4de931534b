/*
 * Base for components that give a CustomShader an integer _Stencil value taken from StencilValue.
 * UpdateCustomParams finds or adds the CustomShader, creates the parameter once, rewrites only its
 * value afterwards, and asks the shader to update. Awake, OnEnable and OnDisable all call it, and
 * it also runs in edit mode. Subclasses add their own parameters after calling the base version.
 */
using System;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.UI.Shaders
{
    [RequireComponent(typeof(CustomShader))]
    [ExecuteInEditMode]
    public abstract class StencilShader : MonoBehaviour 
    {
        /// <summary>
        /// Entries after WidgetUserCircleAvatar number on from 3 (PopupMoreGames is 4, PopupRanking
        /// is 19). That number becomes the stencil value, so inserting or reordering entries
        /// changes the values in use.
        /// </summary>
        public enum ShaderValueType : int
        {
            PopupProfile = 1,
            WidgetBingoBall = 2,
            WidgetUserCircleAvatar = 3,
            PopupMoreGames,
            PopupLuckyBall,
            WidgetBingoCardBoard,
            PopupBingoGiftCardsReceived,
            PopupBingoGiftCards,
            Toast0,
            Toast1,
            Toast2,
            PopupBingoWinOtherRoom,
            PopupBingoRoomFull,
            PopupTournamentWinners,
            PopupWaitingUsers,
            PopupEndGame,
            PopupEndRound,
            PopupEndGameRound,
            PopupRanking

        }

        protected CustomShader shader;
        public Shader Shader
        {
            get { return shader.Shader; }
        }

        protected CustomShader.CustomParam stencilValueParam;
        public ShaderValueType StencilValue = ShaderValueType.PopupProfile;

        protected virtual void Awake()
        {
            UpdateCustomParams();
        }

        protected virtual void OnEnable()
        {
            UpdateCustomParams();
        }

        protected virtual void OnDisable()
        {
            UpdateCustomParams();
        }

        public virtual void UpdateCustomParams()
        {
            if (shader == null)
            {
                shader = this.GetOrAddComponent<CustomShader>();
            }

            // Values below 1 become 1 (PopupProfile), so the stencil written is never zero or
            // negative.
            StencilValue = (ShaderValueType)Math.Max(1, (int)StencilValue);

            if (stencilValueParam == null)
            {
                stencilValueParam = shader.SetParam(new CustomShader.CustomParam("_Stencil", CustomShader.ParamType.Int, StencilValue));
            }
            stencilValueParam.IntVal = (int)StencilValue;

            shader.UpdateShader(false);
        }

        public virtual void RefreshCustomParams()
        {
            if (shader != null)
            {
                shader.Dirty = true;
            }
        }
    }

}
