/*
 * Shows a tournament badge in the lobby when the server reports a next tournament, and hides it
 * otherwise. Start requests the next tournament, and the tournament.next reply drives a scale
 * animation that plays the attached Animation when it finishes. isVisible keeps repeated replies
 * from replaying either animation.
 */
using UnityEngine;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;

public class TournamentNotification : Node {
  bool isVisible;
  Animation anim;

  #region Monobehavior Callbacks
  protected override void OnAwake() {
    base.OnAwake();

    transform.localScale = Vector2.zero;

    anim = GetComponent<Animation>();
  }

  protected override void OnStart() {
    base.OnStart();

    gameClient.RequestTournamentNext();
  }

  #endregion

  protected override void RegisterServerCommands() {
    base.RegisterServerCommands();

    SubscribeToServerExtension("tournament.next", OnReceivedTournamentNext);
  }

  protected virtual void OnReceivedTournamentNext(ISFSObject obj) {
    bool hasTournament = obj.ContainsKey("tournament");
    // Hiding has no lobby check, so a reply without a tournament hides the badge in any scene.
    // Scale is snapped first so each animation starts from a known size.
    if (!hasTournament && isVisible == true) {
      // Hide notification
      transform.localScale = Vector2.one;
      NodeActionScaleTo hideAction = new NodeActionScaleTo(0.25f, 0, 0) { Interpolator = new Interpolator.BounceOut() };
      hideAction.OnFinish((a) => { anim.Play(); });
      RunAction(hideAction);
      isVisible = false;
    } else if (hasTournament && isVisible == false && GameController.Instance.CurrentScene.IsLobby) {
      // Show notification in lobby scene
      transform.localScale = Vector2.zero;
      NodeActionScaleTo showAction = new NodeActionScaleTo(0.25f, 1, 1) { Interpolator = new Interpolator.BounceOut() };
      showAction.OnFinish((a) => { anim.Play(); });
      RunAction(showAction);
      isVisible = true;
    }
  }
}
