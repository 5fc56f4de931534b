/*
 * Bank definition keys: the sound-effect enum names followed by the voice enum names, without the
 * base keys that BingoShouter.GetKeys also adds.
 */
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;

public class BingoShouterBankDefinition : ShouterBankDefinition
{
    public override List<string> GetKeys()
    {
        List<string> ret = new List<string>();
        ret.AddRange(typeof(BingoShouter.BingoShouterKeys).EnumNames(true));
        ret.AddRange(typeof (BingoShouter.BingoVoiceShouterKeys).EnumNames(true));
        return ret;
    }
}
