/*
 * Shows one reward of a campaign pack. The widget stays hidden at zero scale until updateItem
 * recognises the benefit's "de" id. Coins and credits each set their own sprite, text colour and
 * amount from "int". An item clears the text and downloads its store graphic onto this object as a
 * quad mesh. Unrecognised ids leave it hidden.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class CampaignPackItemWidget : TaldaRio.Node
{
    private tk2dTextMesh labelValue;

    protected override void OnAwake()
    {
        base.OnAwake();
        this.labelValue = GetChildLabel("LabelItemValue");
        // Zero scale hides the widget until a recognised benefit sets it back to one.
        transform.localScale = Vector3.zero;
    }

    public void updateItem(Sfs2X.Entities.Data.ISFSObject benefit)
    {
        string itemDropId = benefit.GetUtfString("de");
        if (itemDropId.Equals("lobby.coins"))
        {
            GetComponent<tk2dSprite>().SetSprite("campaign-item_coins");
            transform.localScale = Vector3.one;
            // A missing "int" value shows 0.
            labelValue.text = benefit.GetInt("int", 0).ToStringLocale();
            labelValue.color = new Color(0.988235296f, 0.7137255f, 0.411764711f, 1f);
        }
        else if (itemDropId.Equals("lobby.credits"))
        {
            GetComponent<tk2dSprite>().SetSprite("campaign-iItem_credits");
            transform.localScale = Vector3.one;
            labelValue.text = benefit.GetInt("int", 0).ToStringLocale();
            labelValue.color = new Color(0f, 0.5568628f, 0.8745098f);
        }
        else if (itemDropId.Equals("lobby.item"))
        {
            labelValue.text = string.Empty;
            
            Sfs2X.Entities.Data.ISFSObject itemObject = benefit.GetSFSObject("item");
            string image = itemObject.GetUtfString("storeGraphic");

            GameObject iconsprite = this.gameObject;
            iconsprite.transform.localScale = Vector3.one;
            // The object becomes a quad mesh before the store graphic is downloaded onto it, with
            // expire-time caching.
            RenderUtils.ConvertToQuadMesh(iconsprite, true);
            DownloadImage(image, iconsprite, DownloadController.CacheType.ExpireTime);
        }
    }
}
