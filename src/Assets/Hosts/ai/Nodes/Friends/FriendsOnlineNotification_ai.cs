/*
 * Badge that shows how many friends are online and shrinks to nothing when none are. It starts at
 * zero scale and recounts on Start and on each friends-updated event from the player. It
 * unsubscribes in OnDie.
 */
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.UI;
using UnityEngine;

public class FriendsOnlineNotification : Node {
  tk2dTextMesh friendsCountLabel;

  #region MonoBehavior Callbacks
  protected override void OnAwake() {
    base.OnAwake();

    transform.localScale = Vector3.zero;

    friendsCountLabel = GetChildLabel("FriendsCountLabel");

    // Removing the handler before adding it keeps a single subscription if OnAwake runs more than
    // once.
    gameClient.Player.OnFriendsUpdated -= UpdateFriendsCount;
    gameClient.Player.OnFriendsUpdated += UpdateFriendsCount;
  }

  protected override void OnStart() {
    base.OnStart();

    UpdateFriendsCount();
  }

  #endregion

  public void UpdateFriendsCount() {
    if (FriendListManager.Instance.FriendList != null) {
      int numOnline = 0;

      for (int i = 0; i < FriendListManager.Instance.FriendList.Count(); i++) {
        // A friend counts as online when its Server is set.
        if (FriendListManager.Instance.FriendList[i].Server != null) {
          numOnline++;
        }
      }
      friendsCountLabel.text = numOnline.ToString();

      if (numOnline > 0) {
        // Stopping running actions first lets the grow animation replace a shrink that is still in
        // progress.
        StopAllActions();
        RunAction(new NodeActionScaleTo(0.25f, 1, 1) { Interpolator = new Interpolator.BounceOut() });
      } else if (numOnline <= 0) {
        RunAction(new NodeActionScaleTo(0.25f, 0, 0) { Interpolator = new Interpolator.BounceIn() });
      }
    }
  }

  // Clean up events
  protected override void OnDie() {
    base.OnDie();

    gameClient.Player.OnFriendsUpdated -= UpdateFriendsCount;
  }
}
