/*
 * Base for player panels at a game table. It holds the scene, the player's variables and the table
 * seat, and runs the per-frame UpdateTime hook only between StartCountdown and StopCountdown so
 * subclasses can draw a turn timer.
 */
using UnityEngine;
using TaldaRio;

public class WidgetPlayerBox : WidgetContainer
{
    public GameScene gameScene;
    
    public int PlayerPosition;
    public int TablePosition;

    public UserVariables UserVars
    {
        get;
        private set;
    }

    private bool timerActive;
    public bool PairsGame;
    public int OrderInLayer;

    public virtual void Init(GameScene currentGameScene)
    {
        gameScene = currentGameScene;
        timerActive = false;
        UserVars = new UserVariables(0);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (timerActive)
        {
            UpdateTime();
        }
    }

    protected virtual void UpdateTime() { }

    protected int GetRemainingTurnTime()
    {
        // Reads the scene's remaining turn time as milliseconds and returns the seconds component,
        // so 4500 ms gives 4. Returns -1 when no scene is set.
        return (gameScene != null ? System.TimeSpan.FromMilliseconds(gameScene.turnTimeProgressLeft).Seconds : -1);
    }

    public virtual void UpdateUserVariables(UserVariables userVariables, bool pairs, int order = -1)
    {
        UserVars = userVariables;
        PairsGame = pairs;
        OrderInLayer = order;
    }

    public virtual void SetBoxTablePosition()
    {
        // Seat anchors are found by name, so TablePosition 2 looks for PlayerBox2Vp. Without a
        // match the box stays where it is.
        Transform playerBoxVpTransform = GetTransform("PlayerBox" + TablePosition + "Vp");
        if (playerBoxVpTransform != null)
        {
            transform.position = playerBoxVpTransform.position;
        }
    }

    public virtual void StartCountdown(bool showLabel = true) { timerActive = true; }
    public virtual void StopCountdown(bool init = false) { timerActive = false; }

    public override string ToString ()
    {
        return string.Format("PlayerPosition: {0}, TablePosition: {1}, TimerActive: {2}, UserVars:\n\t {3}", PlayerPosition, TablePosition, timerActive, UserVars);
    }

    public virtual void ClearGameState() { }
}
