/*
 * Shows a localized string on the tk2dTextMesh of the same GameObject and sets it again whenever
 * Locales raises OnLocalesUpdated. Relative keys are prefixed with the name of the outermost
 * ancestor that carries a TaldaRio.Node. The format arguments of the last SetLabelText call are
 * kept, so a language change reformats the same values.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using UnityEngine;

public class LocalizedLabel : MonoBehaviour
{
    [Header("LocalizableLabel: Configuration")]
    public bool IsKeyAbsolute;

    public string LocaleKey;

    [Header("LocalizableLabel: Init OnAwake event")]
    public bool OnAwake = true;

    public bool overrideMaxChars = true;

    private List<object> args = new List<object>();

    /// <summary>
    /// Runs in Start despite the field name OnAwake. Subscription also happens here, so a label
    /// whose Start never runs never refreshes.
    /// </summary>
    private void Start()
    {
        if (OnAwake)
        {
            UpdateLocale(LocaleKey);
        }

        RegisterCallbacks();
    }

    private void OnDestroy()
    {
        UnregisterCallbacks();
    }

    private void UpdateLocale(string localeKey)
    {
        if (string.IsNullOrEmpty(localeKey))
        {
            // An empty key falls back to the GameObject name, which a successful SetLabelText then
            // stores in LocaleKey for later refreshes.
            localeKey = gameObject.name;
        }

        SetLabelText(localeKey, args.ToArray());
    }

    private void RegisterCallbacks()
    {
        TaldaRio.Locales instance = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.Instance;
        if (instance != null)
        {
            // Removing first keeps a repeated registration from subscribing twice.
            instance.OnLocalesUpdated -= OnLocalesUpdated;
            instance.OnLocalesUpdated += OnLocalesUpdated;
        }
    }

    private void UnregisterCallbacks()
    {
        TaldaRio.Locales instance = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.Instance;
        if (instance != null)
        {
            instance.OnLocalesUpdated -= OnLocalesUpdated;
        }
    }

    private void OnLocalesUpdated(string localeCode)
    {
        UpdateLocale(LocaleKey);
    }

    /// <summary>
    /// The loop runs to the top of the hierarchy, so the outermost Node ancestor wins; with none,
    /// the label's own name is used.
    /// </summary>
    private string GetRootName()
    {
        string name = base.name;

        for (Transform parent = base.transform.parent; parent != null; parent = parent.parent)
        {
            if (parent.GetComponent<TaldaRio.Node>() != null)
            {
                name = parent.name;
            }
        }

        return name;
    }

    public void SetLabelText(string baseKey, params object[] args)
    {
        string root = CleanRoot(GetRootName());
        // Example: root "ShopPopup" and base key "Title" give "ShopPopup.Title"; with
        // IsKeyAbsolute the base key is used alone.
        string key = (!IsKeyAbsolute) ? (root + "." + baseKey) : baseKey;
        tk2dTextMesh component = GetComponent<tk2dTextMesh>();
        if (component != null)
        {
            string localized = string.Empty;
            try
            {
                localized = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>.Instance.Get(key, args);
                LocaleKey = baseKey;
            }
            catch (Exception e)
            {
                // this is a bit spammy, so we'll stick to a warning
                Debug.LogWarning(string.Format("Failed to get localization with key '{0}' for label {1}. Error: {2}",
                    baseKey, this.GetGameObjectPath(), e));
            }

            // After an exception, the label is set to an empty string.
            component.text = localized;

            if (overrideMaxChars)
            {
                component.maxChars = component.text.Length;
            }

            // Kept args are replaced, not appended, so a refresh uses only the latest values.
            this.args.Clear();

            if (args != null)
            {
                this.args.AddRange(args);
            }
        }
        else
        {
            Debug.LogError(
                string.Format("LocalizedLabel attached to GameObject without a tk2dTextMesh: {0}",
                    this.GetGameObjectPath()));
        }
    }

    /// <summary>
    /// Cuts at the first "(" when the name contains "(Clone)". For example, "ShopPopup(Clone)"
    /// becomes "ShopPopup", and "Item (1)(Clone)" becomes "Item " with a trailing space.
    /// </summary>
    private string CleanRoot(string root)
    {
        string result = root;

        if (root.Contains("(Clone)"))
            result = root.Substring(0, root.IndexOf('('));

        return result;
    }
}
