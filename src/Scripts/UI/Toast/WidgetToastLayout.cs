/*
 * Fills one of the toast's child layouts (message, achievement or friend) from the toast's data
 * and hides the other children. Each Init method finds its named child, adds a Node component if
 * it lacks one, and shows only that child. It then casts toast.Data to the matching data type, so
 * the caller must pick the method that fits the data. The achievement layout also wires a share
 * button, loads the badge image, and can start a delayed share.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using System.Linq;
using TaldaRio.FacebookSDK;

public class WidgetToastLayout
{
	const string MessageLayoutRoot = "LayoutMessage";
	const string AchievementLayoutRoot = "LayoutAchievement";
	const string FriendLayoutRoot = "LayoutFriend";

	/// <summary>
	/// Snapshot of the toast's direct children taken at construction; OnlyShow switches only these.
	/// </summary>
	readonly Transform[] layouts;

	protected WidgetToast toast;

	public WidgetToastLayout(WidgetToast _toast)
	{
		toast = _toast;
		layouts = toast.transform.Children().ToArray();
	}

	public void InitAchievementLayout()
	{
		Node layout = toast.transform.Find(AchievementLayoutRoot).GetOrAddComponent<Node>();

		OnlyShow(layout.transform);
		
		GameObject sprite = layout.GetGameObject("SpriteAchievement");
		var labelAchievementName = layout.GetChildLabel("LabelAchievementName");
		var labelPoints = layout.GetChildLabel("LeftPoints/LabelPoints");
		var labelCoins = layout.GetChildLabel("RightCoins/LabelCoins");
		labelCoins.text = string.Empty;
		var buttonShare = layout.GetChildButton("ButtonShare");
		var coinsBox = layout.GetChildTransform("RightCoins");
		// Hidden with empty text until the download callback finds a coins benefit.
		coinsBox.SetActive(false);

		// The as cast yields null for any other data type, and the next line would then throw.
		var data = toast.Data as AchievementToastData;
		var achievement = data.Achievement;

		if (buttonShare)
		{
			buttonShare.OnTouched = _ => {
				if (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentLoginType != TalsavikConnection.LoginType.Facebook)
				{
					FacebookController.PostFeedWithoutCustomPopup(achievement.Title, achievement.Description, null);
				}
				else
				{
					PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene.OpenPopup<PopupSystem>(p =>
					{
						p.Init(
							Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupSystem.FacebookShareReminder"),
							PopupSystem.CustomType.FacebookLoginReminer,
							null
						);
					});
				}
			};
		}

		toast.DownloadImage(achievement.ImageUrl, sprite,
			DownloadController.CacheType.ExpireTime,
			null,
			default(Vector2),
			(completedWithNoErrors, go) =>
		{
			// One above the toast's own order, so the downloaded image draws over the toast.
			go.SetSortingLayer(toast.GetSortingLayer());
			go.SetSortingOrder(toast.GetSortingOrder() + 1);
			labelAchievementName.text = achievement.Title;
			labelPoints.text = achievement.Points + string.Empty;

			// If several benefits are coins, the last one's value is the one shown.
			foreach (var benefit in achievement.benefits)
			{
				if (benefit.IsCoins())
				{
					coinsBox.SetActive(true);
					labelCoins.text = benefit.GetValue().ToString();
				}
			}
		});

		if (achievement.DirectShare) {
			// This class is not a MonoBehaviour, so the coroutine runs on the GameController
			// instance; the 1 second delay replaces the 0.5 default.
			PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.StartCoroutine(ShareAchievement(achievement.Title, achievement.Description, 1f));
		}

	}

	

	public void InitMessageLayout()
	{
		Node layout = toast.transform.Find(MessageLayoutRoot).GetOrAddComponent<Node>();

		OnlyShow(layout.transform);

		tk2dSprite icon = layout.GetChildSprite("SpriteIcon");
		tk2dTextMesh title = layout.GetChildLabel("LabelTitle");
		tk2dTextMesh message = layout.GetChildLabel("LabelMessage");

		var data = toast.Data as MessageToastData;
		icon.SetSprite(data.IconName);
		title.text = data.Title;
		message.text = data.Message;
	}

	public void InitFriendLayout()
	{
		Node layout = toast.transform.Find(FriendLayoutRoot).GetOrAddComponent<Node>();

		OnlyShow(layout.transform);

		var friendNickname = layout.GetChildLabel("LabelFriendName");
		var buttonProfile = layout.GetChildButton("ButtonProfile");
		AvatarRemoteSprite friendAvatar = layout.GetChildTransform("SpriteRemoteUserAvatar").GetComponent<AvatarRemoteSprite>();

		var data = toast.Data as FriendToastData;
		friendNickname.text = data.friendNickname;
		friendAvatar.SetAvatarSprite(data.friendId, AvatarRemoteSprite.AvatarType.MediumAvatar, null);

		// Looked up once here and captured, so both touch handlers use that same client.
		var gameClient = Object.FindObjectOfType<GameClient>();
		friendAvatar.GetComponent<Button>().OnTouched = _ => {
			gameClient.RequestUserProfile(data.friendId, null);
		};

		buttonProfile.OnTouched = _ => {
			gameClient.RequestUserProfile(data.friendId, null);
		};
	}

	void OnlyShow(Transform selected)
	{
		for (var i=0; i<layouts.Count(); ++i)
		{
			// Activates the selected child and deactivates every other child in the snapshot;
			// children added after construction are left untouched.
			layouts[i].SetActive(layouts[i] == selected);
		}

	}

	System.Collections.IEnumerator ShareAchievement(string title, string description, float delay = 0.5f)
	{
		yield return new WaitForSeconds(delay);
		FacebookController.PostFeedWithoutCustomPopup(title, description, null);
	}
}
