/*
 * On touch, reads the room's fast, pairs and bag-coin settings at that moment and opens one game
 * info popup with them.
 */
using TaldaRio;

public class WidgetButtonInfo : Button
{
    protected override void OnStart()
    {
        base.OnStart();

        OnTouched = (button) => 
        {
            var gameFast = gameClient.GetRoomFast();
            var gamePairs = gameClient.GetRoomPairs();
            var gameBag = gameClient.GetRoomBagCoins();
            OpenPopupUnique<PopupGameInfo>(p =>
              {
                  p.Init(gameFast, gamePairs, gameBag);
              });
        };
    }
}
