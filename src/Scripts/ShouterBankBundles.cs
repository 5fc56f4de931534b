/*
 * Two bundle banks whose key lists are the names of BingoShouter's sound-effect enum and of its
 * voice enum, respectively.
 */
using TaldaRio;
using TaldaRio.Extensions;

public class BingoShouterBankBundle : ShouterBankBundle
{
    protected override string[] GetBankKeys()
    {
        return typeof(BingoShouter.BingoShouterKeys).EnumNames(true);
    }
}

public class BingoVoiceShouterBankBundle : ShouterBankBundle
{
    protected override string[] GetBankKeys()
    {
        return typeof(BingoShouter.BingoVoiceShouterKeys).EnumNames(true);
    }
}
