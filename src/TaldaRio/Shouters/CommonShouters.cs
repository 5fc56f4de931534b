/*
 * Defines the sound banks that the common shouter registers and a few static helpers that play
 * shared sounds. Each bank class extends base bank initialization and adds its own keys, each
 * mapped to the value that `Ls` returns for a name. `CommonShouter<T>` registers the common bank
 * and then the game bank after its base banks. It reports its keys as the names of
 * `CommonShouterKeys`. `CommonSFX` sends quiz sounds through the shouter of `GameClient.Instance`.
 */
using System.Collections.Generic;
using TaldaRio.Extensions;

namespace TaldaRio
{
    public abstract class CommonShouterBankFromResources : ShouterBankFromResources
    {}
    
    public class CommonShouterBankFromBundle : ShouterBankFromBundle < CommonShouterBankFromBundle >
    {
        public CommonShouterBankFromBundle(ShouterBankBundle bundle) : base(bundle)
        {
        }
    }
    
	public class CommonShouterBank : CommonShouterBankFromResources
	{
		protected override bool InitBank()
		{
			// The button-click entry is added only when base initialization returns true, and that
			// same result is returned, so a failed base init leaves this bank without the entry.
			bool success = base.InitBank();
			if (success)
			{
				AddToBank(CommonShouterKeys.ButtonClick, Ls("btn-click"));
			}
			return success;
		}

		protected override bool IsGameBank()
		{
			return false;
        }
	}

    public class GameShouterBank : CommonShouterBankFromResources
    {
        protected override bool InitBank()
        {
            bool success = base.InitBank();
            if (success)
            {
                base.InitBank();
                AddToBank(CommonShouterKeys.BackgroundMusic, Ls("background"));
                AddToBank(CommonShouterKeys.BackgroundMusicGame, Ls("background-game"));
            }
            return success;
        }

        protected override bool IsGameBank()
        {
            return true;
        }
    }

    public class CommonShouter<T> : Shouter<T> where T : CommonShouter<T>
	{
        protected override void InitBanks()
        {
            // Base banks are registered first, then the common bank, then the game bank.
            base.InitBanks();
            RegisterBank(new CommonShouterBank());
            RegisterBank(new GameShouterBank());
        }

		public override List<string> GetKeys()
		{
			// Only the `CommonShouterKeys` names are returned here, with no bank-specific keys
			// appended.
			List<string> keys = new List<string>();
			keys.AddRange(typeof(CommonShouterKeys).EnumNames());
			return keys;
		}
	}

	public static class CommonSFX
	{
		public static void PlayQuizSuccess()
		{
			// This depends on `GameClient.Instance` and its `Shouter` being set when it is called.
			GameClient.Instance.Shouter.Shout(CommonShouterKeys.QuizSuccess);
		}

		public static void PlayQuizFailure()
		{
			GameClient.Instance.Shouter.Shout(CommonShouterKeys.QuizFailure);
		}
	}
}
