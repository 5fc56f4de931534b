/*
 * Wraps a raw object and turns its fields into a typed reward: UpdateObject reads the numeric type
 * and the description text into two enums, and GetValue later reads the payload from a key chosen
 * by that type and caches it. The typed accessors and the Is* checks build on those two steps, so
 * UpdateObject must have run before they give meaningful answers. Colour helpers turn the string
 * payload into a Unity Color.
 */
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class Benefit : SFSObjectWrapper<Benefit>
{
    /// <summary>
    /// UpdateObject casts the "t" number straight into this enum, so the numbers must match the raw
    /// data; a number with no member behaves like Unkown, giving null from GetValue and -1 from
    /// GetId.
    /// </summary>
    public enum BenefitTypeEnum
    {
        Unkown = -1,
        Graphic = 0,
        Action = 1,
        Int = 2,
        String = 3,
        Item = 4,
        Double = 5
    }

    /// <summary>
    /// From LobbyCoins = 4 on, values continue implicitly, so LobbyCredits is 5 and ParchisKillType
    /// is 13; UpdateObject sets these only from the description text, never from a number.
    /// </summary>
    public enum BenefitDesc
    {
        Unkown = -1,
        LobbyBadge = 0,
        LobbyMultiplicator = 1,
        LobbyMultiplicatorCoins = 2,
        LobbyMultiplicatorCredits = 3,
        LobbyCoins = 4,
        LobbyCredits,
        LobbyPoints,
        LobbyItem,
        LobbyChatPrivate,
        LobbyChatEmoticons,
        LobbyChatColor,
        ParchisPawnColor,
        ParchisPawnType,
        ParchisKillType
    }

    /// <summary>
    /// Filled on the first GetValue call; for Action, Unkown or unlisted types it stays null, so
    /// every call runs the switch again.
    /// </summary>
    private object value = null;

    public Benefit(object obj) : base(obj)
    {
    }

    public BenefitTypeEnum BenefitType { get; private set; }
    public BenefitDesc Description { get; private set; }
    public string DescriptionRaw { get { return rawObj.GetString("de", string.Empty); } }

    public override void UpdateObject()
    {
        base.UpdateObject();
        // A missing "t" gives -1, which maps to Unkown.
        BenefitType = (BenefitTypeEnum) rawObj.GetInt("t", (int) BenefitTypeEnum.Unkown);
        // Reset first, so text that matches no case, such as "lobby.other", ends as Unkown.
        Description = BenefitDesc.Unkown;
        // Lowercased so "Lobby.Coins" still matches "lobby.coins" and becomes LobbyCoins.
        var desc = DescriptionRaw.ToLowerInvariant();
        switch (desc)
        {
            case "lobby.badge":
                Description = BenefitDesc.LobbyBadge;
                break;
            case "lobby.multiplicator":
                Description = BenefitDesc.LobbyMultiplicator;
                break;
            case "lobby.multiplicator.coins":
                Description = BenefitDesc.LobbyMultiplicatorCoins;
                break;
            case "lobby.multiplicator.credits":
                Description = BenefitDesc.LobbyMultiplicatorCredits;
                break;
            case "lobby.coins":
                Description = BenefitDesc.LobbyCoins;
                break;
            case "lobby.credits":
                Description = BenefitDesc.LobbyCredits;
                break;
            case "lobby.points":
                Description = BenefitDesc.LobbyPoints;
                break;
            case "lobby.item":
                Description = BenefitDesc.LobbyItem;
                break;
            case "lobby.chat.private":
                Description = BenefitDesc.LobbyChatPrivate;
                break;
            case "lobby.chat.emoticons":
                Description = BenefitDesc.LobbyChatEmoticons;
                break;
            case "lobby.chat.color":
                Description = BenefitDesc.LobbyChatColor;
                break;
            case "parchis.pawncolor":
                Description = BenefitDesc.ParchisPawnColor;
                break;
            case "parchis.pawntype":
                Description = BenefitDesc.ParchisPawnType;
                break;
            case "parchis.killtype":
                Description = BenefitDesc.ParchisKillType;
                break;
        }
    }

    /// <summary>
    /// Each type reads its own key ("d", "int", "str", "g" or "item") with a zero or empty default,
    /// so a missing key still caches a value.
    /// </summary>
    public object GetValue()
    {
        if (value == null)
        {
            switch (BenefitType)
            {
                case BenefitTypeEnum.Double:
                    value = rawObj.GetDouble("d", 0d);
                    break;
                case BenefitTypeEnum.Int:
                    value = rawObj.GetInt("int", 0);
                    break;
                case BenefitTypeEnum.String:
                    value = rawObj.GetString("str", string.Empty);
                    break;
                case BenefitTypeEnum.Graphic:
                    value = rawObj.GetString("g", string.Empty);
                    break;
                case BenefitTypeEnum.Item:
                    value = SFSObjectWrapper<Item>.CreateOrNull(rawObj.GetObject("item"));
                    break;
            }
        }

        return value;
    }

    /// <summary>
    /// These convert whatever GetValue cached: a null payload gives 0 or an empty string, and a
    /// Double payload of 2.5 gives IntValue 2 because Convert rounds to even.
    /// </summary>
    public double DoubleValue { get { return System.Convert.ToDouble(GetValue()); } }
    public int IntValue { get { return System.Convert.ToInt32(GetValue()); } }
    public string StringValue { get { return System.Convert.ToString(GetValue()); } }
    public string GraphicValue { get { return System.Convert.ToString(GetValue()); } }
    public Item ItemValue { get { return GetValue() as Item; } }

    /// <summary>
    /// Keyed by the trimmed hex text of StringValue; GetParchisPawnColor swaps a matching key for
    /// its paired string before converting it.
    /// </summary>
    public static Dictionary<string, string> PawnColorLUT = new Dictionary<string, string>
    {
        {"F5DE00", "FFCC00"},
        {"0055FF", "008AD5"},
        {"DD331C", "EF3518"},
        {"00A81E", "00BA41"}
    };

    public Color GetParchisPawnColor(Color defaultColor)
    {
        string color = StringValue.TrimHexColor();
        // The table is only consulted for ParchisPawnColor benefits; other descriptions, and
        // unmatched keys, convert the trimmed text directly with defaultColor as the fallback
        // argument.
        if (Description == BenefitDesc.ParchisPawnColor && PawnColorLUT.ContainsKey(color))
        {
            return (Color) PawnColorLUT[color].HexToColor(defaultColor);
        }
        return (Color) color.HexToColor(defaultColor);
    }

    public Color GetColorValue(Color defaultColor)
    {
        // Unlike GetParchisPawnColor, this passes the untrimmed StringValue to the HTML-style
        // converter and ignores Description.
        return (Color) StringValue.HexToColorHTML(defaultColor);
    }

	public int GetId()
	{
		// Every listed type reads "id"; Unkown, Action and unlisted numbers return -1.
		switch( BenefitType )
		{
			case BenefitTypeEnum.Double:
			case BenefitTypeEnum.Graphic:
			case BenefitTypeEnum.Int:
			case BenefitTypeEnum.String:
			case BenefitTypeEnum.Item:
				return rawObj.GetInt("id");
			default:
				return -1;
		}
	}

    public bool IsCoins() { return Description == BenefitDesc.LobbyCoins; }
    public bool IsCredits() { return Description == BenefitDesc.LobbyCredits; }
    public bool IsPoints() { return Description == BenefitDesc.LobbyPoints;}
    /// <summary>
    /// Both conditions are needed: a LobbyItem whose payload produced no Item is not treated as an
    /// item.
    /// </summary>
    public bool IsItem() { return Description == BenefitDesc.LobbyItem && ItemValue != null; }
    public bool IsChatColor() { return Description == BenefitDesc.LobbyChatColor; }
    public bool IsMultiplicator() { return Description == BenefitDesc.LobbyMultiplicator; }
    public bool IsMultiplicatorCoins() { return Description == BenefitDesc.LobbyMultiplicatorCoins; }
    public bool IsMultiplicatorCredits() { return Description == BenefitDesc.LobbyMultiplicatorCredits; }
    /// <summary>
    /// The &amp;&amp; stops before ItemValue is dereferenced when IsItem is false; a match is any
    /// equipment type beginning with "giftcard".
    /// </summary>
    public bool IsGiftcard() { return IsItem() && System.Array.FindIndex(ItemValue.EquipmentTypes, str => str.StartsWith("giftcard")) != -1; }

    public string GetLocalText()
    {
        // Items take their text from the Item; every other benefit reads "tr", and gets null when
        // that key is missing.
        if (IsItem()) return ItemValue.Description;
        return rawObj.GetString("tr", null);
    }

    public string GetLocalTitleText()
    {
        if (IsItem()) return ItemValue.Title;
        return null;
    }

    public override string ToString()
    {
        // For example, a LobbyCoins benefit with an Int payload of 100 prints "[LobbyCoins] -
        // [100]".
        return "[" + Description + "] - [" + GetValue() + "]";
    }
}
