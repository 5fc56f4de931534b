/// <summary>
/// A PopupCampaign variant whose awake and show steps defer entirely to the base class.
/// </summary>
public class PopupCampaign2x1 : PopupCampaign {

    protected override void OnAwake() {
        base.OnAwake();
    }

    protected override void ShowCampaign() {
        base.ShowCampaign();
    }
}
