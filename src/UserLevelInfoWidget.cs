/*
 * Shows the player's level, progress bar, point totals and progress percentage, and redraws them
 * on every user-variable update. OnStart finds the labels and seeds expAdded with the current
 * UserPoints, so the first refresh opens no popup. It then subscribes and renders once directly.
 * The progress bar is driven through shader parameters on the levelBarBar sprite.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class UserLevelInfoWidget : WidgetContainer {
  private tk2dTextMesh levelLabel;   
  private CustomShader levelBarShader;   
  private tk2dTextMesh labelTotalPoints;   
  private tk2dTextMesh labelNextLevel;   
  private tk2dTextMesh labelExpAdded;   
  /// <summary>
  /// The last UserPoints value seen. Each update compares against it to detect gained points.
  /// </summary>
  private long expAdded;   
  private tk2dTextMesh labelExpPercentage;   
  public bool UseDefaultColors = true;   

     
  protected override void OnStart() {     
    base.OnStart();     
     
    this.levelLabel = GetChildLabel("levelStarLabel");     
    this.labelExpPercentage = GetChildLabel("levelUpPercentage");     
    this.labelTotalPoints = GetChildLabel("LabelTotalPoints");     
    this.labelNextLevel = GetChildLabel("LabelNextLevel");     
    this.labelExpAdded = GetChildLabel("LabelExpAdded");     
         
    if (labelExpAdded) labelExpAdded.SetActive(false);     
  if (gameClient.Player.UserVariables != null) this.expAdded = gameClient.Player.UserVariables.UserPoints;     
    gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;     
    gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;     
    // Renders the current values right away instead of waiting for the first event.
    OnUserVariablesUpdated(false);     
  }     
     protected override void OnDie() {     
    gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;     
    base.OnDie();     
  }     
     private  void OnUserVariablesUpdated(bool animate) {     
         
    if (gameClient.Player.UserVariables != null     
          && PersistentSingleton<GameClient,ShowInHierarchyNoSpawn>.Instance != null     
      ) {     
      if (levelLabel) {     
        levelLabel.text = gameClient.Player.UserVariables.Level.ToString();     
      }     
               
      // Looks the shader up lazily and keeps it once found. While it is still null, each update
      // tries again.
      levelBarShader = levelBarShader ?? (GetChildSprite("levelBarBar") ? GetChildSprite("levelBarBar").GetComponent<CustomShader>() : null);     
          
      if (levelBarShader) {     
                   
        // Maps NextLevelPct, a 0 to 100 value, into _Alpha; for example, 45 becomes 0.45.
        levelBarShader.SetParam(new CustomShader.CustomParam(      
            "_Alpha"      
            , CustomShader.ParamType.Float      
            , PersistentSingleton<GameClient,ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.NextLevelPct / 100.0f      
          ));      

                   
        // When this is false, both colour parameters are left as they are.
        if (UseDefaultColors) {      
          levelBarShader.SetParam(new CustomShader.CustomParam(      
              "_FirstColor"      
              , CustomShader.ParamType.Color      
              , new Color(.5176471f,.7882353f,.9882353f,1f)      
            ));      
         levelBarShader.SetParam(new CustomShader.CustomParam( "_SecondColor" , CustomShader.ParamType.Color , new Color(1f,1f,1f,1f) ));      
        }      
  levelBarShader.Dirty = true;      
      }     
               
      if (labelTotalPoints) labelTotalPoints.text = gameClient.Player.UserVariables.UserPoints.ToStringLocale();     
      if (labelNextLevel) labelNextLevel.text = gameClient.Player.UserVariables.LevelPointsMax.ToStringLocale();     
           
      // Example: going from 500 to 620 opens a popup for 120. When the base is 0, or the points
      // drop, no popup opens, but the base still updates.
      if (expAdded != gameClient.Player.UserVariables.UserPoints) {     
        var variation = gameClient.Player.UserVariables.UserPoints - expAdded;     
        var variationPositive = variation > 0;     
        if (expAdded != 0) {     
          if (variationPositive)     
            gameClient.OpenPopupCurrencyAdded(CurrencyType.Exp,    
              (int)(gameClient.Player.UserVariables.UserPoints - expAdded)    
            );     
        }     
        expAdded = gameClient.Player.UserVariables.UserPoints;     
      }     
         
      if (labelExpPercentage)    
        labelExpPercentage.text = PersistentSingleton<GameClient,ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.NextLevelPct + "%";    
    }     
  }     
}
