/*
 * Shows the coin and credit balances as animated counters and reacts to the player's user-variable
 * updates. OnAwake finds the labels and hides the "added" deltas. OnStart wires the two buttons to
 * currency-pack requests, subscribes to updates, and seeds the baselines and counters. Each update
 * compares the new balances with lastCoinAmount and lastCreditAmount to show a signed delta, maybe
 * open a popup, and animate or snap the counter. OnDie unsubscribes.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class UserEconomyInfoWidget : WidgetContainer {
	/// <summary>
	/// The count-up time that UpdatePlayerAttribute applies to both counters. OnStart sets it to 4.
	/// </summary>
	private float duration;   
	   
	private tk2dTextMesh coinsAddedLabel;   
	private tk2dTextMesh creditsAddedLabel;   
	   
	private LabelAnimatedNumber labelCoins;   
	private LabelAnimatedNumber labelCredits;   
	   
	private tk2dSprite levelPowerUp;   
	   
	/// <summary>
	/// The last balances shown, used as the base for each delta. A value of 0 is treated as having
	/// no earlier balance.
	/// </summary>
	private long lastCoinAmount;   
	private long lastCreditAmount;   
  protected override void OnAwake() {     
    base.OnAwake();     
    this.coinsAddedLabel = GetChildLabel("LabelCoinsAdded");     
    this.creditsAddedLabel = GetChildLabel("LabelCreditsAdded");     
    this.labelCoins = GetChildWidget<LabelAnimatedNumber>("LabelNumCoins");     
    this.labelCredits = GetChildWidget<LabelAnimatedNumber>("LabelNumCredits");     
    this.levelPowerUp = GetChildSprite("CoinsLevelUpRay");     
     
    if (coinsAddedLabel) coinsAddedLabel.SetActive(false);     
    if (creditsAddedLabel) creditsAddedLabel.SetActive(false);     
  }     

  protected override void OnStart() {     
    base.OnStart();     
     
    var buttonCoins = GetChildButton("ButtonCoins");     
    var buttonCredits = GetChildButton("ButtonCredits");     
         
    if (buttonCoins) {     
      buttonCoins.OnTouched = (button) => {     
        gameClient.RequestCurrencyPacks(CurrencyType.Coins, null, null, null);    
      };     
    }     
    if (buttonCredits) {     
      buttonCredits.OnTouched = (button) => {    
        gameClient.RequestCurrencyPacks(CurrencyType.Credits, null, null, null);    
      };     
    }     
     
    // Removing the handler before adding it keeps it from being subscribed twice if OnStart runs
    // again on the same player.
    gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;     
    gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;     
     
    this.lastCoinAmount = gameClient.Player.UserVariables.Coins;     
    this.lastCreditAmount = gameClient.Player.UserVariables.Credits;     
         
    if (labelCoins)  labelCoins.ForceValue(this.lastCoinAmount);     
    if (labelCredits)  labelCredits.ForceValue(this.lastCreditAmount);     
         
    if (levelPowerUp)    
      levelPowerUp.gameObject.SetActive(false);     
           
    duration = 4.0f;     
  }     
     public  void OnUserVariablesUpdated(bool animate) {     
         
    // The update is ignored unless the variables exist and the player's NotifyVariablesUpdated is
    // set.
    if (this.gameClient.Player.UserVariables != null      
          && gameClient.Player.NotifyVariablesUpdated      
      ) {     
      if (animate) {     
        if (lastCoinAmount != gameClient.Player.UserVariables.Coins) {     
          // Example: going from 1000 to 1250 gives 250, so the label reads "+250". Going from 1000
          // to 800 gives "-200", with no plus sign and no popup.
          var variation = gameClient.Player.UserVariables.Coins - lastCoinAmount;     
          var variationPositive = variation >= 0;     
  var animation4pp = GameObject.Find("AnimationCoinsExplosion(Clone)");     
          // The popup opens only for a gain from a non-zero base, and only while no coin explosion
          // clone exists in the scene.
          if (variationPositive && lastCoinAmount != 0 && animation4pp == null)     
            gameClient.OpenPopupCurrencyAdded(CurrencyType.Coins, (int)variation);     
               
          if (coinsAddedLabel) {     
            // Deactivating the label and then stopping and playing the animation restarts it from
            // the beginning, even if a previous one was still running.
            coinsAddedLabel.SetActive(false);     
            coinsAddedLabel.text = variationPositive     
              ? "+" + variation.ToStringLocale()     
              : variation.ToStringLocale();     
            var anim = coinsAddedLabel.GetComponent<Animation>();     
            anim.Stop();     
            anim.Play();     
          }     
               
          // When the old balance was 0, the counter jumps to the new value instead of counting up
          // from zero.
          UpdatePlayerAttribute(CurrencyType.Coins, lastCoinAmount == 0);     
          lastCoinAmount = gameClient.Player.UserVariables.Coins;     
        }     
  // Credits follow the same rules as coins, checked on their own, so both can change in one
  // update.
  if (lastCreditAmount != gameClient.Player.UserVariables.Credits) {     
          var variation = gameClient.Player.UserVariables.Credits - lastCreditAmount;     
          var variationPositive = variation >= 0;     
  var animation4pp = GameObject.Find("AnimationCoinsExplosion(Clone)");     
          if (variationPositive && lastCreditAmount != 0 && animation4pp == null)     
            gameClient.OpenPopupCurrencyAdded(CurrencyType.Credits, (int)variation);     
               
          if (creditsAddedLabel) {     
            creditsAddedLabel.SetActive(false);     
            creditsAddedLabel.text = variationPositive     
              ? "+" + variation.ToStringLocale()     
              : variation.ToStringLocale();     
            var anim = creditsAddedLabel.GetComponent<Animation>();     
            anim.Stop();     
            anim.Play();     
          }     
               
          UpdatePlayerAttribute(CurrencyType.Credits, lastCreditAmount == 0);     
          lastCreditAmount = gameClient.Player.UserVariables.Credits;     
        }     
      } else {     
        // The non-animated path resyncs both baselines and snaps the counters, with no delta label
        // or popup.
        lastCoinAmount = gameClient.Player.UserVariables.Coins;     
        lastCreditAmount = gameClient.Player.UserVariables.Credits;     
               
        if (labelCoins) labelCoins.ForceValue(this.lastCoinAmount);     
        if (labelCredits) labelCredits.ForceValue(this.lastCreditAmount);     
      }     
         
      if (levelPowerUp)     
        levelPowerUp.gameObject.SetActive(false);     
    }     
  }     
  /// <summary>
  /// Picks the counter by type. Any other type, such as Exp, does nothing. forceValue snaps the
  /// counter; otherwise it counts toward the player's current balance over duration.
  /// </summary>
  public void UpdatePlayerAttribute(CurrencyType type, bool forceValue = false)    
  {    
    var labelToAnimate = type == CurrencyType.Coins ? labelCoins : (type == CurrencyType.Credits ? labelCredits : null);    
    if(labelToAnimate != null)    
    {    
      labelToAnimate.Duration = duration;    
      if (forceValue)    
        labelToAnimate.ForceValue(type == CurrencyType.Coins ? gameClient.Player.UserVariables.Coins : gameClient.Player.UserVariables.Credits);    
      else    
        labelToAnimate.SetNextValue(type == CurrencyType.Coins ? gameClient.Player.UserVariables.Coins : gameClient.Player.UserVariables.Credits);    
    }    
  }    

  /// <summary>
  /// Checks for null so that teardown works even without a client or player.
  /// </summary>
  protected override void OnDie() {     
    if (gameClient != null && gameClient.Player != null)     
      gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;     
    base.OnDie();     
  }     
}
