/*
 * Bingo sound shouter. InitBanks registers a resources-backed bank after the base banks. GetKeys
 * extends the base key list with every sound-effect enum name and then every voice enum name. The
 * nested bank reports itself as a game bank and, only when base initialisation succeeds, maps both
 * background-music keys to "background".
 */
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;

public class BingoShouter : CommonShouter<BingoShouter>
{
    public enum BingoShouterKeys
    {
        BackgroundMusicExtraBall, BackgroundMusicHotCard, Line, PickCoins, PickPoint, Pop,
        PowerUpCoins, Countdown, WinLine, Win2Lines, WinBingo, LuckyBallBuy, LuckyBallChimes, LuckyBallSelect,
        LuckyBallWin, LuckyBallWinOpen, ExtraballLose, ExtraballWin1, ExtraballWin2
    };

    public enum BingoVoiceShouterKeys
    {
        Bingo, BingoOther, BuyCards, StartSoon, Start, End, Balls
    };

    protected override void InitBanks()
    {
        base.InitBanks();
        RegisterBank(new BingoShouterBankFromResources());
    }

    public override List<string> GetKeys()
    {
        List<string> ret = base.GetKeys();
        ret.AddRange(typeof(BingoShouterKeys).EnumNames(true));
        ret.AddRange(typeof(BingoVoiceShouterKeys).EnumNames(true));
        return ret;
    }

    public class BingoShouterBankFromResources : ShouterBankFromResources
    {
        protected override bool IsGameBank()
        {
            return true;
        }

        protected override bool InitBank()
        {
            bool ret = base.InitBank();
            // On failure nothing is added to the bank, and the base result is passed back
            // unchanged.
            if (ret)
            {
                AddToBank(CommonShouterKeys.BackgroundMusicEntry, Ls(new[] { "background" }), null);
                AddToBank(CommonShouterKeys.BackgroundMusic, Ls(new[] { "background" }), null);
            }
            return ret;
        }
    }
}
