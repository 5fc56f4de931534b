/*
 * Holds the chosen announcer voice and a queue of ball numbers waiting to be called, and sends
 * voice keys to the shared GameClient's Shouter. InitVoice resets and then sets the static Voice
 * and VoiceBundleName fields.
 */
using System.Collections.Generic;
using TaldaRio;

public static class BingoVoices {
    public static string Voice;
    public static string VoiceBundleName;
    private static Queue<int> queuesBalls = new Queue<int>();

    /// <summary>
    /// Only the last two digits matter, so 104 picks the same voice as 4. Remainders 0 and 1 share
    /// a voice, as do 3 and 6. A remainder of 2, one from 7 to 99, or a negative input (-5 % 100 =
    /// -5) leaves both fields empty.
    /// </summary>
    public static void InitVoice(int genderVoice) {
        Voice = string.Empty;
        VoiceBundleName = string.Empty;
        switch (genderVoice % 100) {
            case 0:
                Voice = "Chica";
                      break;
            case 1:
                Voice = "Chica";
                break;
            case 3:
            case 6:
                Voice = "Brasileira";
                break;
            case 4:
                Voice = "Emily";
                break;
            case 5:
                Voice = "Harris";
                break;
            default:
                break;
        }
        // The bundle name is the voice prefixed with "Voice", and it stays empty when no voice was
        // chosen.
        if (!string.IsNullOrEmpty(Voice)) {
            VoiceBundleName = string.Format("Voice{0}", Voice);
        }
    }

    public static void QueueBall(int ballNumber) {
        queuesBalls.Enqueue(ballNumber);
    }

    /// <summary>
    /// Takes the oldest queued ball; Queue.Dequeue throws InvalidOperationException when nothing
    /// has been queued.
    /// </summary>
    public static void PlayQueuedBallNumber() {
        PlayBallNumber(queuesBalls.Dequeue());
    }

    public static void PlayBallNumber(int ballNumber) {
        // Balls are 1-based while the shout index is 0-based, so ball 1 plays index 0.
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoVoiceShouterKeys.Balls, ballNumber - 1);
    }

    /// <summary>
    /// Uses QueueShout rather than Shout, as PlayStartSoon does.
    /// </summary>
    public static void PlayBuyCards() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.QueueShout(BingoShouter.BingoVoiceShouterKeys.BuyCards);
    }

    public static void PlayBingo() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoVoiceShouterKeys.Bingo);
    }

    public static void PlayBingoOther() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.Shout(BingoShouter.BingoVoiceShouterKeys.BingoOther);
    }

    public static void PlayStartSoon() {
        PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Shouter.QueueShout(BingoShouter.BingoVoiceShouterKeys.StartSoon);
    }
};
