/// <summary>
/// Another PopupCampaign variant that adds no behaviour of its own to awake or show.
/// </summary>
public class PopupCampaignSingle : PopupCampaign {

    protected override void OnAwake() {
        base.OnAwake();
    }

    protected override void ShowCampaign() {
        base.ShowCampaign();
    }
}
