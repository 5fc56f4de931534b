/*
 * Base for typed views over server data that accepts an ISFSObject, a Hashtable or a JSON string,
 * keeps it as an ISFSObject, and keeps a Hashtable made by a JSON round trip. Null or any other
 * input type is replaced by an empty object and table, with a warning. A failed JSON conversion
 * empties only the table. UpdateObject runs after each load or refresh and by default marks the
 * provider dirty. Static helpers build lists of T from arrays through T's one-argument
 * constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TaldaRio.Extensions;
using TaldaRio.Helpers.CrossPlatform;
using static TaldaRio.UI.UITypes;
using Sfs2X.Entities.Data;
using UnityEngine;

public abstract class SFSObjectWrapper<T> : DataProvider where T : class {
    protected ISFSObject rawObj;
    protected Hashtable rawHash;

    #region Constructors

    public SFSObjectWrapper(object obj) {
        rawObj = InitObject(obj);

        if (rawObj == null) {
            Debug.LogWarning(String.Format("SFSObjectWrapper<{0}> can not be loaded from invalid data. Using empty SFSObject.", typeof(T)));
            rawObj = new SFSObject();
            rawHash = new Hashtable();
        } else {
            try {
                rawHash = ToJson().FromJSONString();
            } catch (Exception e) {
                Debug.LogWarning("If you read this, you've to fix it. God bless you. " + e);
                rawHash = new Hashtable();
            }
        }

        // This virtual call runs before the derived class's constructor body, so an override must
        // not rely on fields that body sets.
        UpdateObject();
    }

    /// <summary>
    /// With no argument only UpdateObject runs, and the stored data stays as it is.
    /// </summary>
    public void Refresh(object obj = null) {
        if (obj != null) {
            rawObj = InitObject(obj);

            if (rawObj == null) {
                Debug.LogWarning(String.Format("SFSObjectWrapper<{0}> can not be loaded from invalid data. Using empty SFSObject.", typeof(T)));
                rawObj = new SFSObject();
                rawHash = new Hashtable();
            } else {
                try {
                    rawHash = ToJson().FromJSONString();
                } catch (Exception e) {
                    Debug.LogWarning("If you read this, you've to fix it. God bless you. " + e);
                    rawHash = new Hashtable();
                }
            }
        }

        UpdateObject();
    }

    #endregion

    #region Initialization

    protected ISFSObject InitObject(object obj) {
        ISFSObject sfsObj = obj as ISFSObject;
        if (sfsObj != null) {
            return sfsObj;
        }

        Hashtable hashObj = obj as Hashtable;
        if (hashObj != null) {
            return SerializeFromHash(hashObj);
        }

        string strObj = obj as string;
        if (strObj != null) {
            return SerializeFromJson(strObj);
        }

        return null;
    }

    #endregion

    #region UpdateMethods

    public virtual void UpdateObject() {
        SetDirty(true);
    }

    [Obsolete("Please use 'UpdateObject()' instead", true)]
    public virtual void UpdateObject(ISFSObject obj) { }

    #endregion

    #region Serialization

    public virtual ISFSObject SerializeFromHash(Hashtable hash) {
        return SmartFoxHelpers.ToSfsObject(hash);
    }

    public virtual ISFSObject SerializeFromJson(string json) {
        return SmartFoxHelpers.ToSfsObject(json);
    }

    #endregion

    #region Getters

    public virtual ISFSObject GetRawObject() {
        return rawObj;
    }

    public virtual Hashtable GetRawHash() {
        return rawHash;
    }

    public string ToJson() {
        return SmartFoxHelpers.ToJsonX(rawObj);
    }

    public Hashtable ToHash() {
        return rawHash;
    }

    #endregion

    #region Miscelaneous Methods

    public string GetDump() {
        return rawObj == null ? "Raw Object is null" : rawObj.GetDump();
    }

    public override string ToString() {
        return String.Format("{0}: {1}", typeof(T), GetDump());
    }

    /// <summary>
    /// Takes the text after the first occurrence of prefix, or the whole string when the prefix is
    /// absent, removes dots and parses it ignoring case. For example, prefix "type." with
    /// "item.type.gold.bar" gives "goldbar". A name with no match falls back to the member named
    /// "unkown".
    /// </summary>
    public TEnum ParseTypeString<TEnum>(string prefix, string typeStr) {
        int prefixStart = typeStr.IndexOf(prefix);
        string value = typeStr.Substring(prefixStart != -1 ? prefixStart + prefix.Length : 0).Replace(".", string.Empty);

        try {
            return (TEnum)Enum.Parse(typeof(TEnum), value, true);
        }
        catch (ArgumentException) {
            return (TEnum)Enum.Parse(typeof(TEnum), "unkown", true);
        }
    }

    #endregion

    #region Static Methods

    public static IEnumerable<T> EnumerateFromArray(ISFSArray array) {
        for (int i = 0; i < array.Size(); ++i) {
            ISFSObject sfsObj = array.GetObject(i, (ISFSObject)null);
            // This returns a null object if sfsObj is null
            yield return CreateOrNull(sfsObj);
        }
    }

    /// <summary>
    /// Entries that are not objects become null items in this list, while the ArrayList overload
    /// skips them.
    /// </summary>
    public static List<T> CreateFromArray(ISFSArray array) {
        List<T> list = new List<T>(array.Count);
        list.AddRange(EnumerateFromArray(array));
        return list;
    }

    public static List<T> CreateFromArray(ArrayList array) {
        List<T> list = new List<T>(array.Count);
        for (int i = 0; i < array.Count; i++) {
            Hashtable ht = array[i] as Hashtable;
            if (ht != null) {
                // This checks for not null as well
                T item = CreateOrNull(ht);
                if (item != null) {
                    list.Add(item);
                }
            }
        }

        return list;
    }

    public static T CreateOrNull(object obj) {
        if (obj != null) {
            // T needs a public constructor taking a single object, or Activator throws.
            return (T)Activator.CreateInstance(typeof(T), new object[] {obj});
        }
        return null;
    }

    #endregion
}
