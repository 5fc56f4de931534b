/*
 * Plays the bingo game's sound effects by handing one BingoShouter key per call to the Shouter of
 * the persistent GameClient instance. Every method is a single forwarding call except
 * PlayCellAudio, which picks one of the two private helpers from a cell event value. Code outside
 * the class can reach the pop and line sounds only through that enum.
 */
using TaldaRio;

public static class BingoSFX {
    /// <summary>
    /// Sound that a card cell event asks for; None means the cell change plays nothing.
    /// </summary>
    public enum CellAudioSFX {
        None,
        PopCard,
        Line
    }

    /// <summary>
    /// Each Play method looks the client up through the singleton at call time rather than caching
    /// it, so it uses whichever instance exists when the sound fires.
    /// </summary>
    public static void PlayCountdown() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.Countdown);
    }

    public static void PlayPickCoins() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.PickCoins);
    }

    public static void PlayPickPoint() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.PickPoint);
    }

    public static void PlayPowerUpCoins() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.PowerUpCoins);
    }

    /// <summary>
    /// Private so that cell sounds go through PlayCellAudio and its enum instead of being called
    /// directly.
    /// </summary>
    private static void PlayPop() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.Pop);
    }

    private static void PlayLine() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.Line);
    }

    /// <summary>
    /// PopCard plays Pop and Line plays Line; None, or any other integer cast into the enum,
    /// matches no case and plays nothing.
    /// </summary>
    public static void PlayCellAudio(CellAudioSFX sfx) {
        switch (sfx) {
            case CellAudioSFX.PopCard:
                PlayPop();
                break;
            case CellAudioSFX.Line:
                PlayLine();
                break;
        }
    }

    /// <summary>
    /// The win, extra-ball and lucky-ball methods below keep no state, so calling two of them back
    /// to back sends two separate shouts.
    /// </summary>
    public static void PlayWin2Lines() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.Win2Lines);
    }

    public static void PlayWinBingo() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.WinBingo);
    }

    public static void PlayWinLine() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.WinLine);
    }

    public static void PlayExtraballLose() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.ExtraballLose);
    }

    public static void PlayExtraballWin1() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.ExtraballWin1);
    }

    public static void PlayExtraballWin2() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.ExtraballWin2);
    }

    public static void PlayLuckyBallBuy() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.LuckyBallBuy);
    }

    public static void PlayLuckyBallChimes() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.LuckyBallChimes);
    }

    public static void PlayLuckyBallSelect() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.LuckyBallSelect);
    }

    public static void PlayLuckyBallWin() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.LuckyBallWin);
    }

    public static void PlayLuckyBallWinOpen() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoShouterKeys.LuckyBallWinOpen);
    }
};
