/*
 * Swaps a tk2dSprite to the variant of its current sprite named for the active locale, or to the
 * fallback locale's variant when that is missing. Variants are sprite definitions that share a
 * base name and end in an underscore plus a code from LocaleCodes.Locales. The sprite is
 * relocalized on Awake, on each locale change to a code not yet applied, and on any update tick
 * where the sprite name differs from the one this component last set, which catches sprites
 * changed by other code.
 */
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using static TaldaRio.UI.UITypes;
using UnityEngine;


public class LocalizedSprite : MonoBehaviour, IUpdateHandler
{
    private tk2dSprite sprite;
    /// <summary>
    /// Name this component last applied; HandleUpdate compares the current sprite against it.
    /// </summary>
    private string cachedSpriteName;
    /// <summary>
    /// Locale code actually applied, which is the fallback code when the current one had no
    /// variant.
    /// </summary>
    private string localeCode;

    [Header("LocalizableSprite: Init OnAwake event")]
    public bool OnAwake = true;

    private void Awake()
    {
        sprite = gameObject.GetComponent<tk2dSprite>();

        if (OnAwake && sprite != null)
        {
            UpdateSpriteLocale(sprite);
        }

        // Update ticks arrive through GameController instead of Unity's Update; OnDestroy removes
        // the registration.
        GameController.RegisterUpdateCallback(this);
    }

    private void OnDestroy()
    {
        GameController.UnregisterUpdateCallback(this);
    }

    private void OnEnable()
    {
        Locales instance = Locales.GetInstance();

        if (instance != null)
        {
            // Removing first keeps repeated enables from subscribing twice.
            instance.OnLocalesUpdated -= OnLocalesUpdated;
            instance.OnLocalesUpdated += OnLocalesUpdated;
        }
    }

    private void OnDisable()
    {
        Locales instance = Locales.GetInstance();
        if (instance != null)
        {
            instance.OnLocalesUpdated -= OnLocalesUpdated;
        }
    }

    private void OnLocalesUpdated(string newLocaleCode)
    {
        if (sprite != null && sprite.CurrentSprite != null)
        {
            if (sprite != null && localeCode != newLocaleCode)
            {
                UpdateSpriteLocale(sprite);
            }
        }
        else
        {
            PSLog.W(CommonLogCategories.UI).Invoke(PSLog.Format(CommonLogCategories.UI,
                "LocalizedSprite {0} has a null sprite and wont work.",
                this.GetGameObjectPath()));
        }
    }

    private void UpdateSpriteLocale(tk2dSprite sprite)
    {
        if (sprite != null && sprite.CurrentSprite != null)
        {
            SetSprite(sprite.CurrentSprite.name);
        }
        else
        {
            PSLog.W(CommonLogCategories.UI).Invoke(PSLog.Format(CommonLogCategories.UI,
                "LocalizedSprite {0} has a null sprite and wont work.",
                this.GetGameObjectPath()));
        }
    }

    /// <summary>
    /// A null sprite logs a warning each time this is called.
    /// </summary>
    public void HandleUpdate()
    {
        if (sprite != null && sprite.CurrentSprite != null)
        {
            if (sprite != null && !sprite.CurrentSprite.name.Equals(cachedSpriteName))
            {
                UpdateSpriteLocale(sprite);
            }
        }
        else
        {
            PSLog.W(CommonLogCategories.UI).Invoke(PSLog.Format(CommonLogCategories.UI,
                "LocalizedSprite {0} has a null sprite and wont work.",
                this.GetGameObjectPath()));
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

    /// <summary>
    /// Sets the 2dSprite based on the current locale, and updates the SpriteName to the
    /// localedversion. If the current locale isn't available, uses the fallback locale.
    /// </summary>
    public void SetSprite(string spriteName)
    {
        if (sprite == null)
        {
            return;
        }

        string localeCodeUpdate = Singleton<Locales, SingletonNoFeatures>.Instance.LocaleCode;
        // Example: for "btn_play_en" with locale "es", a definition "btn_play_es" is picked when
        // the collection has one.
        Pair<string, bool> evalDef = PollLocalizedSpriteName(spriteName, localeCodeUpdate);

        // A missing variant for the current code, or a name with no locale suffix, retries with
        // the fallback code; if that also fails, the original name is set again unchanged.
        if (!evalDef.Second)
        {
            localeCodeUpdate = LocaleCodes.GetFallbackLocaleCode();
            evalDef = PollLocalizedSpriteName(spriteName, localeCodeUpdate);
        }

        localeCode = localeCodeUpdate;
        sprite.SetSprite(evalDef.First);
        cachedSpriteName = evalDef.First;
    }

    /// <summary>
    /// Returns the chosen name and whether a localized definition matched. Non-localized names come
    /// back unchanged with false, and the first matching definition in collection order wins.
    /// </summary>
    private Pair<string, bool> PollLocalizedSpriteName(string spriteName, string locale)
    {
        if (!IsLocalizedSprite(spriteName))
        {
            return new Pair<string, bool>(spriteName, false);
        }

        foreach (tk2dSpriteDefinition tk2DSpriteDef in sprite.Collection.inst.spriteDefinitions)
        {
            if (IsDesiredDefinition(tk2DSpriteDef.name, spriteName, locale))
            {
                return new Pair<string, bool>(tk2DSpriteDef.name, true);
            }
        }

        return new Pair<string, bool>(spriteName, false);
    }

    /// <summary>
    /// True when the text after the last underscore is a listed locale code, e.g. "btn_play_en"
    /// when "en" is listed.
    /// </summary>
    public bool IsLocalizedSprite(string spriteName)
    {
        return spriteName.Contains('_') &&
               LocaleCodes.Locales.Contains(spriteName.Substring(spriteName.LastIndexOf('_') + 1));
    }

    /// <summary>
    /// Compares the base names before the last underscore, and requires the definition's suffix to
    /// contain "_" plus the code. spriteName must contain an underscore, which IsLocalizedSprite
    /// checks before PollLocalizedSpriteName calls this.
    /// </summary>
    public bool IsDesiredDefinition(string defName, string spriteName, string localeCode)
    {
        int defSeparator = defName.LastIndexOf('_');
        return defSeparator >= 0 &&
               defName.Substring(0, defSeparator) == spriteName.Substring(0, spriteName.LastIndexOf('_')) &&
               defName.Substring(defSeparator).Contains("_" + localeCode);
    }

    private bool SpriteNameDoesNotExist(tk2dSprite spr, string spriteName)
    {
        return spr.Collection.GetSpriteIdByName(spriteName) == -1;
    }
}
