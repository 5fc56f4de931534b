/*
 * Fills in the in-game info popup with the round counter, the game type, the prize bag and the
 * close, away and ranking buttons. It reads the current scene as a GameScene, whose feature flags
 * decide which buttons stay visible and what they do. It expects the popup's children to exist,
 * since it looks them up by name.
 */
using TaldaRio;
using TaldaRio.Extensions;

public class PopupGameInfo : Popup
{
    public void Init(bool fast, bool pairs, long bag)
    {
        tk2dTextMesh typeLabel = GetChildLabel("LabelTypeValue");
        tk2dTextMesh prizeLabel = GetChildLabel("LabelBagValue");

        GameScene gameScene = GameController.Instance.CurrentScene as GameScene;

        bool isRound = gameClient.IsRoundsGame();

        // For a non-rounds game the round block is hidden; otherwise it shows "current/total".
        if (!isRound)
        {
            GetChildGameObject("RoundInfo").SetActive(false);
        }
        else
        {
            tk2dTextMesh roundLabel = GetChildLabel("LabelRoundValue");

            int totalRounds = gameClient.GetRoomRounds();
            Sfs2X.Entities.Variables.RoomVariable rv = gameClient.GetRoomRoundResults();
            int currentRound = 1;
            // The room variable holds one array entry per finished round, so the current round is
            // that count plus one. For example, 2 results out of 5 rounds shows "3/5". With no
            // variable yet it stays at 1.
            if (rv != null)
            {
                currentRound = rv.GetSFSArrayValue().Count + 1;
            }

            roundLabel.text = currentRound + "/" + totalRounds;
        }

        string type = Locales.Instance.Get("MiniGameInfo.typeNormal");

        // Both flags together pick the combined label and each flag alone picks its own label.
        // With neither flag set, the normal label is kept.
        if (fast && pairs)
        {
            type = Locales.Instance.Get("MiniGameInfo.typeFastPairs");
        }
        else if (fast)
        {
            type = Locales.Instance.Get("MiniGameInfo.typeTurbo");
        }
        else if (pairs)
        {
            type = Locales.Instance.Get("MiniGameInfo.typePairs");
        }

        typeLabel.text = type;

        prizeLabel.text = bag.ToStringLocale();


        Button button = GetChildButton("ButtonClose");

        if (button)
        {
            // Plain assignment replaces any earlier touch handler on the close button.
            button.OnTouched = delegate(Button _)
            {
                Close();
            };
        }

        Button awayButton = GetChildButton("ButtonAway");

        if (gameScene.FeaturesAusentMode)
        {
            if (awayButton != null)
            {
                // This uses += so any handlers already on the away button still run.
                awayButton.OnTouched += delegate(Button _)
                {
                    Close();
                };
            }
        }
        else
        {
            if (awayButton != null)
            {
                awayButton.SetActive(false);
            }
        }

        if (gameScene.FeaturesGameRanking)
        {
            UnityEngine.GameObject viewPawns = GetChildGameObject("TogglePawnsMode");

            if (viewPawns != null)
            {
                viewPawns.SetActive(false);
            }

            Button rankingButton = GetChildButton("ButtonRanking");

            System.Collections.Generic.List<UnityEngine.GameObject> playerBoxes = new System.Collections.Generic.List<UnityEngine.GameObject>();

            // This collects only the PlayerBox0 to PlayerBox3 objects that are active right now.
            // The list is captured by the closure, so boxes activated later are left out.
            for (int i = 0; i < 4; i += 1)
            {
                UnityEngine.GameObject playerBox = UnityEngine.GameObject.Find("PlayerBox" + i);

                if (playerBox != null && playerBox.IsActive())
                {
                    playerBoxes.Add(playerBox);
                }
            }

            rankingButton.OnTouched = delegate(Button _)
            {
                OpenPopupUnique<PopupGameRanking>(delegate(PopupGameRanking p)
                    {
                        // The ranking popup receives the collected boxes and the room's pairs
                        // setting.
                        p.Init(playerBoxes, false, true, gameClient.GetRoomPairs());
                    }
                );
            };

            // Si el modo ausente está desactivado moverlo a la posición del
            // botón de modo ausente.
            if (!gameScene.FeaturesAusentMode && awayButton != null)
            {
                rankingButton.transform.position = awayButton.transform.position;
            }
        }
        else
        {
            // With ranking disabled, the button is only hidden and never gets a handler.
            UnityEngine.GameObject rankingButton = GetChildGameObject("ButtonRanking");

            if (rankingButton != null)
            {
                rankingButton.SetActive(false);
            }
        }
    }

}
