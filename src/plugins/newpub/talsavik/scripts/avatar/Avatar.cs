/*
 * Shows a user's profile picture downloaded from the game host as a sprite child, and falls back
 * to a default child sprite while no picture is shown. The id-based InitImage builds the picture
 * URL with a requested size and hands it to the URL-based InitImage. That overload stores the
 * display settings, wires the touch action and starts the download. Its callback drops results if
 * the avatar has died or a newer URL was requested, then replaces the previous picture and scales,
 * rotates, positions and sorts the new one. DestroyPic and ResetState remove the picture and show
 * the default sprite again.
 */
using TaldaRio.Extensions;
using UnityEngine;

/// <summary>
/// Avatar.
/// </summary>
public class Avatar : TaldaRio.Button
{
    [UnityEngine.Header("Avatar: Configuration")]
    /// <summary>
    /// size of the image. if none is specified the param /fb/pic/height will be ignored and AvatarDefaultSize will be used
    /// </summary>
    public float AvatarSize;

    /// <summary>
    /// The avatar image offset.
    /// </summary>
    public Vector2 AvatarImageOffset = Vector2.zero;

    /// <summary>
    /// When false, InitImage disables the button instead of making a touch open the user's profile.
    /// </summary>
    public bool Touchable = true;

    /// <summary>
    /// reference to the avatar image
    /// holding the private reference allows us to quickly remove the current avatar-pic
    /// when a different avatar is to be loaded
    /// </summary>
    private SpriteRenderer fbPix;

    /// <summary>
    /// holds the user id
    /// 0 indicates missing id
    /// </summary>
    private long talsavikId;

    /// <summary>
    /// holds the default avatar
    /// </summary>
    private tk2dSprite spriteDefault;

    private float scale;
    private float scaleDefault;
    private float rotation;
    private Vector3 position;
    private string sortingLayerName;
    private int sortingOrder;

    /// <summary>
    /// Latest URL passed to InitImage; callbacks for any other URL are ignored, so a slower older
    /// download cannot replace a newer picture.
    /// </summary>
    private string currentURL;
    /// <summary>
    /// Set in OnDie so that download callbacks arriving afterwards do nothing.
    /// </summary>
    private bool AlreadyDead;

    public bool HasAvatar { get { return talsavikId != 0L; } }

    protected override void OnAwake()
    {
        base.OnAwake();
        spriteDefault = GetChildSprite("AvatarDefault");
    }

    /// <summary>
    /// Inits the profile image.
    /// </summary>
    /// <param name="talsavikId">User id.</param>
    public void InitImage(long talsavikId, float scale, float scaleDefault, float rotation, Vector3 position, string sortingLayerName, int sortingOrder, System.Action<bool, GameObject> OnCompleted = null)
    {
        // A reload is skipped only for a nonzero id whose stored settings all match; a zero id
        // always clears the picture.
        if (talsavikId != 0 && IsSameImage(talsavikId, scale, scaleDefault, rotation, position, sortingLayerName, sortingOrder))
        {
            return;
        }

        if (talsavikId != 0)
        {
            //build the URL which is to be called in ordner to obtain the avatar
            int gameId = TaldaRio.GameController.Instance.Client.IdVideoGame;
            // With AvatarSize 0 the size is 150, so width=150 and height=150 are handed to
            // BuildURL, and the picture is later scaled against 150.
            float imageSize = (AvatarSize > 0) ? AvatarSize : 150;

            string avatarURL = string.Format("{0}/api/game/{1}/user/{2}/picture", GetBaseUrl(), gameId, talsavikId);
            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            parameters.Add("width", imageSize.ToString());
            parameters.Add("height", imageSize.ToString());
            avatarURL = avatarURL.BuildURL(includePublicKey: false, parameters: parameters);

            this.InitImage(avatarURL, scale, scaleDefault, rotation, position, sortingLayerName, sortingOrder, imageSize, talsavikId, OnCompleted);
        }
        else
        {
            DestroyPic();
        }
    }

    public bool IsSameImage(long talsavikId, float scale, float scaleDefault, float rotation, Vector3 position, string sortingLayerName, int sortingOrder)
    {
        return this.talsavikId == talsavikId
        &&
        this.scale == scale
        &&
        this.scaleDefault == scaleDefault
        &&
        this.rotation == rotation
        &&
        this.position == position
        &&
        this.sortingLayerName == sortingLayerName
        &&
        this.sortingOrder == sortingOrder;
    }

    public void InitImage(string url, float scale, float scaleDefault, float rotation, Vector3 position, string sortingLayerName, int sortingOrder, float imageSize, long talsavikId, System.Action<bool, GameObject> OnCompleted = null)
    {
        // Stored before the download starts, so IsSameImage compares against the latest request
        // even while it is still loading.
        this.talsavikId = talsavikId;
        this.scale = scale;
        this.scaleDefault = scaleDefault;
        this.rotation = rotation;
        this.position = position;
        this.sortingLayerName = sortingLayerName;
        this.sortingOrder = sortingOrder;

        if (spriteDefault != null)
        {
            // The default sprite gets a z scale of 0.
            spriteDefault.transform.localScale = new Vector3(scaleDefault, scaleDefault, 0);
        }

        if (this.Touchable)
        {
            // The handler captures this call's id, so a later InitImage replaces it with one for
            // the new id.
            OnTouched = t =>
            {
                gameClient.RequestUserProfile(talsavikId, null);
            };
        }
        else
        {
            Disabled = true;
        }

        currentURL = url;

        TaldaRio.DownloadController downloadController = TaldaRio.GameController.GetInstance().DownloadController;
        downloadController.Download(url, TaldaRio.DownloadController.FileType.texture, TaldaRio.DownloadController.CacheType.ApplicationLifeTimeMem, null, (success, data) =>
        {
            // In this case the callback returns null instead of a texture.
            if (AlreadyDead || !currentURL.Equals(url))
            {
                return null;
            }

            // Carries the old picture's tint over to the replacement; white when there was none.
            Color colorBeforeDestroy = Color.white;
            if (fbPix != null)
            {
                colorBeforeDestroy = fbPix.color;
            }

            // The old picture is removed even when the download failed, which leaves the default
            // sprite showing.
            DestroyPic();

            Texture2D texture = null;
            if (success)
            {
                texture = TaldaRio.Utils.LoadOrCastTexture(data, url);
                if (talsavikId == this.talsavikId && texture != null)
                {
                    ActivateDefault(false);

                    fbPix = RenderUtils.CreateSpriteFromTexture<SpriteRenderer>(texture, null);
                    fbPix.color = colorBeforeDestroy;
                    fbPix.transform.parent = transform;
                    fbPix.transform.localPosition = new Vector3(position.x, position.y, position.z);
                    if (OnCompleted != null)
                    {
                        // Called before scale, rotation, offset and sorting are applied below.
                        OnCompleted(fbPix.gameObject != null, fbPix.gameObject);
                    }

                    // adjust image-scale
                    float standardScale = imageSize / fbPix.sprite.bounds.size.x * scale;
                    // Each axis is scaled on its own, so the sprite's local size becomes imageSize
                    // × scale on both axes and non-square images are stretched. For example,
                    // bounds 3 by 2, imageSize 150 and scale 0.01 give 0.5 and 0.75, so both sides
                    // are 1.5 units.
                    float scaleY = imageSize / fbPix.sprite.bounds.size.y * scale;
                    fbPix.transform.localScale = new Vector3(standardScale, scaleY, 1);

                    // adjust image-rotation
                    fbPix.transform.localRotation = Quaternion.Euler(0, 0, rotation);

                    // A nonzero offset replaces the position set above, and its z becomes 0.
                    if (AvatarImageOffset != Vector2.zero)
                    {
                        fbPix.transform.localPosition = AvatarImageOffset;
                    }

                    fbPix.sortingLayerName = sortingLayerName;
                    fbPix.sortingOrder = sortingOrder;
                }
                else
                {
                    // This branch is also reached when the stored id no longer matches this
                    // download's id; OnCompleted is not called here.
                    Debug.LogWarning(":avatar: Download successful but data was null");
                }
            }
            else
            {
                // On failure, OnCompleted gets false with no object.
                if (OnCompleted != null)
                {
                    OnCompleted(false, null);
                }

                Debug.LogWarning(":avatar: Failed to download avatar");
            }

            return texture;
        });
    }

    /// <summary>
    /// Gets the base URL.
    /// </summary>
    /// <returns>The base URL.</returns>
    private string GetBaseUrl()
    {
        return TaldaRio.GameController.GetInstance().GameHost;
    }

    protected override void OnDie()
    {
        base.OnDie();
        AlreadyDead = true;
    }

    public void SetBorderSprite(string spriteName)
    {
        // UpdateState is called after the base button's normal sprite name is changed.
        spriteNormal = spriteName;
        UpdateState();
    }

    /// <summary>
    /// Destroies the current picture
    /// without this, two avatars will appear on top of each other
    /// when changing the avatar
    /// </summary>
    public void DestroyPic()
    {
        if (fbPix != null)
        {
            // Both the picture's game object and its renderer are destroyed.
            Destroy(fbPix.gameObject);
            Destroy(fbPix);
        }
        // The default sprite is activated even when no picture existed.
        ActivateDefault(true);
    }

    private void ActivateDefault(bool activate)
    {
        if (spriteDefault != null)
        {
            spriteDefault.gameObject.SetActive(activate);
        }
    }

    public void ResetState()
    {
        // A zero id makes HasAvatar false, and the empty handler stops touches from requesting a
        // profile.
        talsavikId = 0;
        OnTouched = t =>
        {
        };
        DestroyPic();
    }
}
