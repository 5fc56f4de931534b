/*
 * Requests an immediate game from GameClient when a push message arrives while the lobby scene is
 * current. Anywhere else, Execute returns Error and CanBeProcessed returns false.
 */
using UnityEngine;

using TaldaRio;
using TaldaRio.Extensions;

namespace PriroVio
{
    public class PushActionPlayNow : PushAction
    {
		public PushActionPlayNow(PushMessage message)
            : base(message)
		{
		}

		public override PushMessage.PushActionResult Execute()
		{
			if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsLobby)
			{
				PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.RequestPlayNow();
				return PushMessage.PushActionResult.Success;
			}

            return PushMessage.PushActionResult.Error;
		}

		public override bool CanBeProcessed()
		{
			return base.CanBeProcessed() && PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.IsLobby;
		}

        public override bool IsValid()
        {
            // Stricter than the store and buy-item actions: only bit 2 of Location is accepted.
            return base.IsValid() && CheckLocation(2);
        }
	}
}
