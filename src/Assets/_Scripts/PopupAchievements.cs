/*
 * Shows the player's achievements as a scrolling list, creating the bars a few per frame so a long
 * list does not stall one frame. InitAchievementList queues the categories in reverse order, sets
 * IsLoading, moves the list holder off to the left and shows a loading label and spinner. While
 * loading, each OnUpdate that passes CheckInputs takes the category at the end of the queue and
 * creates up to SPAWN_RATE bars for its subcategories, removing the category once it is empty.
 * When the queue is empty, OnLateUpdate calls OnAchievementsSpawned, which sets the scroll limits,
 * moves the holder back and ends loading. Tapping an achievement shows its details in one of two
 * bubbles.
 */
using System.Collections.Generic;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using static TaldaRio.Interpolator;
using UnityEngine;

public class PopupAchievements : Popup
{
	/// <summary>
	/// Number of subcategory bars created per frame; with 1, ten subcategories take ten frames.
	/// </summary>
	public const int SPAWN_RATE = 1;
	public GameObject WidgetAchievementBar;
	private ScrollZone scrollZone;
	private GameObject scrollHolder;

	private tk2dTextMesh labelInformation;
	private Spinner spriteLoadingSprinner;

	/// <summary>
	/// Category of the most recently created bar, used so only the first bar of each category gets
	/// a category header.
	/// </summary>
	public string lastCategoryName;

	[System.NonSerialized]
	private Bubble bubbleLeft;

	[System.NonSerialized]
	private Bubble bubbleRight;

	private readonly List<GameObject> achievementsBars = new List<GameObject>();


	public bool IsLoading { get; private set; }

	/// <summary>
	/// Held in reverse order, so taking the last element gives the categories in their original
	/// order.
	/// </summary>
	private List<KeyValuePair<AchievementList.Category, IDictionary<AchievementList.Subcategory, AchievementExt[]>>> pendingAchievements = new List<KeyValuePair<AchievementList.Category, IDictionary<AchievementList.Subcategory, AchievementExt[]>>>();

	protected override void OnAwake()
	{
		base.OnAwake();

		var childBubbleLeft = transform.FindChild("BubbleLeft");
		bubbleLeft = childBubbleLeft.GetOrAddComponent<Bubble>();

		var childBubbleRight = transform.FindChild("BubbleRight");
		bubbleRight = childBubbleRight.GetOrAddComponent<Bubble>();

		labelInformation = GetChildLabel("LabelInformation");
		labelInformation.SetActive(false);

		spriteLoadingSprinner = GetChildWidget<Spinner>("SpriteLoadingSprinner");

		GetChildButton("ButtonClose").Map(button => button.OnTouched = _ => Close());

		scrollZone = GetChildWidget<ScrollZone>("ScrollZone");
		scrollZone.OnScrolled += OnScrollAchievementList;
		// Zero limits hold the scroll still until OnAchievementsSpawned sets the Y limits from the
		// created bars.
		scrollZone.ScrollMovementMinimum = 400;
		scrollZone.ShouldLimitScroll = true;
		scrollZone.ScrollLimitsX = Vector3.zero;
		scrollZone.ScrollLimitsY = Vector3.zero;
		scrollHolder = GetChildGameObject("ScrollHolder");
	}

	/// <summary>
	/// Only the Y position follows the scroll; X is left as set by InitAchievementList and
	/// OnAchievementsSpawned.
	/// </summary>
	private void OnScrollAchievementList(ScrollZone scroll)
	{
		if(scrollHolder)
		{
			Vector3 localPosition = scrollHolder.transform.localPosition;
			localPosition.y = scroll.ScrollPosition.y;
			scrollHolder.transform.localPosition = localPosition;
		}
	}

	public override void IntroTween()
	{
		// The popup starts 1000 units below and the move action brings it to the origin over one
		// second with an elastic ease; the scroll zone is pushed 40 units along z.
		this.transform.position = new Vector3(0, -1000f, 0);

		var scrollZoneTransform = this.scrollZone.gameObject.transform;
		var scrollZonePosition = scrollZoneTransform.position;
		var invisibleScrollZonePosition = new Vector3(scrollZonePosition.x, scrollZonePosition.y,
													scrollZonePosition.z + 40);
		this.scrollZone.gameObject.transform.position = invisibleScrollZonePosition;

		var nodeActionMoveTo = new NodeActionMoveTo(1, Vector2.zero, false, new ElasticOut(0.6f));
		this.RunAction(nodeActionMoveTo);
	}

	public override void OutroTween()
	{
		// Bars are removed from the list before being destroyed, from the back, so indices stay
		// valid.
		for (int i = achievementsBars.Count - 1; i >= 0; --i)
		{
			var achievementBar = achievementsBars[i];
			achievementsBars.RemoveAt(i);
			achievementBar.Destroy();
		}

		var popupScaleOut = new NodeActionScaleTo(0.3f, 0f) { Interpolator = new ElasticIn(1f) };
		var actionOnPreDestroy = new NodeActionInvoke(() => OnPreDestroy.Map(act => act.Invoke(this)));
		var actionElasticOut = new NodeActionInvoke(() => gameObject.Destroy());
		var actionSequenceClose = new NodeActionSequence(popupScaleOut, actionOnPreDestroy, actionElasticOut);

		// When the close animation cannot run, the same pre-destroy callback and destroy happen at
		// once, so the popup is still removed.
		if (!RunAction(actionSequenceClose)) // if the action can't be run, destroy normally the popup
		{
			OnPreDestroy.Map(act => act.Invoke(this));
			gameObject.Destroy();
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		if(!CheckInputs())
			return;

		if(IsLoading && pendingAchievements.Count > 0)
		{
			var index = pendingAchievements.Count - 1;
			var item = pendingAchievements[index];
			// An empty category is not removed until a later frame, so each category costs one
			// extra frame.
			if(item.Value.Count > 0)
			{
				var spawnedCount = 0;
				// Removals are collected and applied after the loop, because changing the
				// dictionary while iterating it would throw.
				var removeList = new List<KeyValuePair<AchievementList.Subcategory, AchievementExt[]>>();
				foreach(var subcategory in item.Value)
				{
					if(spawnedCount < SPAWN_RATE)
					{
						++spawnedCount;

						removeList.Add(subcategory);
						// The first bar goes under the scroll holder; each later bar is parented
						// to the previous bar's "VirtualPositionNext" child, so bars are laid out
						// one after another relative to the bar before.
						var newAchievementBar = achievementsBars.Count != 0
							? InstantiateObject(
								WidgetAchievementBar,
								achievementsBars.Last().transform.FindChild("VirtualPositionNext").transform)
							: InstantiateObject(WidgetAchievementBar, scrollHolder.transform);
						newAchievementBar.name = "WidgetAchievementBar" + achievementsBars.Count;
						var achievementsBar = newAchievementBar.GetComponent<WidgetAchievementsBar>();

						// The comparison ignores case. Example: subcategories from categories
						// "Combat", "combat", "Social" give headers only on the first Combat bar
						// and the first Social bar; each headed bar moves down by 1.3 times the
						// label height, so a 20-unit label shifts it 26 units.
						if(string.IsNullOrEmpty(lastCategoryName) || !lastCategoryName.Equals(item.Key.LocalizedName, System.StringComparison.OrdinalIgnoreCase))
						{
							lastCategoryName = item.Key.LocalizedName;
							achievementsBar.SetLabelCategoryText(item.Key.LocalizedName);
							var categorySize = achievementsBar.LabelCategory.GetBounds().size.y * 1.3f;
							var currentPosition = newAchievementBar.transform.localPosition;
							newAchievementBar.transform.localPosition = new Vector3(currentPosition.x,
																				currentPosition.y - categorySize,
																				currentPosition.z);
						}

						achievementsBar.ButtonListener = AchievementListener;
						achievementsBar.SetAchievements(subcategory.Value);
						achievementsBars.Add(newAchievementBar);
						continue;
					}
					break;
				}
				foreach(var removeListEl in removeList)
				{
					item.Value.Remove(removeListEl);
				}
			}
			else
			{
				pendingAchievements.RemoveAt(index);
			}
		}
	}

	protected override void OnLateUpdate()
	{
		base.OnLateUpdate();
		// Also fires when nothing was queued, so an empty list finishes on the first late update
		// and shows the no-messages text.
		if (IsLoading && pendingAchievements.Count == 0)
			OnAchievementsSpawned();
	}

	public void InitAchievementList(AchievementList achievementList)
	{
		GetLabel("LabelTotalAchievements/LabelAchievements").text = achievementList.Achieved + " / " +
																	achievementList.Total;
		IsLoading = true;
		// During loading the holder sits two screen widths to the left; OnAchievementsSpawned sets
		// X back to zero.
		scrollHolder.transform.localPosition = new Vector3(Node.CurrentScene.MainCamera.ScreenExtents.size.x * -2,
															scrollHolder.transform.localPosition.y,
															scrollHolder.transform.localPosition.z);

		labelInformation.text = Locales.GetInstance().Get("PopupInbox.Loading");
		labelInformation.SetActive(true);
		spriteLoadingSprinner.SetActive(true);
		spriteLoadingSprinner.Play();

		pendingAchievements.AddRange(achievementList.Categories);
		pendingAchievements.Reverse();
	}

	private void OnAchievementsSpawned()
	{
		labelInformation.SetActive(achievementsBars.Count == 0); //if there is no achievements, show a popup message
		spriteLoadingSprinner.SetActive(false);
		spriteLoadingSprinner.Stop();
		if(achievementsBars.Count == 0)
		{
			labelInformation.text = Locales.GetInstance().Get("PopupInbox.NoMessages");
		}
		if(achievementsBars.Count > 0)
		{
			var heightAchievementBar = achievementsBars[0].GetBounds().size.y;
			scrollZone.ScrollLimitsY.x = heightAchievementBar * 0.8125f;
			// Example: bars 100 high give a first limit of 81.25 and a second of the holder's
			// height minus 150, divided by its world Y scale.
			scrollZone.ScrollLimitsY.y = (scrollHolder.GetMaxBounds().size.y - (heightAchievementBar + heightAchievementBar / 2)) / scrollHolder.transform.lossyScale.y;
		}

		scrollHolder.transform.localPosition = new Vector3(0, scrollHolder.transform.localPosition.y,
															scrollHolder.transform.localPosition.z);
		IsLoading = false;
	}

	private void AchievementListener(Button b, AchievementExt achievement, bool last)
	{
		// The last achievement in a bar uses the right bubble placed to the right; any other uses
		// the left bubble placed to the left.
		var visibleBubble = last ? bubbleRight : bubbleLeft;
		var invisibleBubble = last ? bubbleLeft : bubbleRight;

		var visibleNode = visibleBubble.GetOrAddComponent<Node>();
		var invisibleNode = invisibleBubble.GetOrAddComponent<Node>();

		if(!visibleBubble.IsActive)
			visibleBubble.SetActive(true);

		var scaleIn = new NodeActionScaleTo(0.2f, 0.0f) { Interpolator = new ElasticIn(1.0f) };

		var actionConfigurations = new NodeActionInvoke(() =>
			{
				visibleBubble.ResetCoinsLabel();

				visibleBubble.transform.parent = b.transform;
				Bounds bubbleBounds = visibleBubble.GetComponent<tk2dSlicedSprite>().GetBounds();
				int side = last ? 1 : -1;
				// Offsets the bubble by 0.4331 of its width, so a 300-wide bubble sits at 129.93
				// or -129.93.
				float xPos = bubbleBounds.size.x * 0.4331f * side;
				visibleBubble.transform.localPosition = new Vector3(xPos, 0, 0);
				visibleBubble.ResetCoinsLabel();
				visibleBubble.LabelName.text = achievement.Title;
				visibleBubble.LabelDescription.text = achievement.Description;
				visibleBubble.LabelPoints.text = achievement.Points + string.Empty;

				// Coin text is hidden first by ResetCoinsLabel; only coin benefits set it, and if
				// several exist the last one wins.
				for(int i = 0; i < achievement.benefits.Length; ++i)
				{
					if(achievement.benefits[i].IsCoins())
					{
						visibleBubble.SetLabelCoinsText(achievement.benefits[i].GetValue().ToString());
					}
				}
			});

		var scaleOut = new NodeActionScaleTo(OutroAnimationDuration, 1f) { Interpolator = new ElasticOut(1f) };
		var delay = new NodeActionDelay(5f);
		var scaleOutAction = new NodeActionScaleTo(OutroAnimationDuration, 0.0f) { Interpolator = new ElasticIn(1.0f) };
		// The visible bubble shrinks, is refilled, grows, stays for five seconds and shrinks
		// again, while the other bubble is scaled down to zero.
		var sequenceAction = new NodeActionSequence(scaleIn, actionConfigurations, scaleOut, delay, scaleOutAction);

		var scaleIn2 = new NodeActionScaleTo(OutroAnimationDuration, 0f) { Interpolator = new ElasticOut(1f) };

		visibleNode.StopAllActions();
		visibleNode.RunAction(sequenceAction);

		invisibleBubble.StopAllActions();
		invisibleNode.RunAction(scaleIn2);
	}

	/// <summary>
	/// Detail bubble whose coin sprite and coin background stay hidden until SetLabelCoinsText is
	/// called.
	/// </summary>
	private class Bubble : Node
	{
		public tk2dTextMesh LabelName;
		public tk2dTextMesh LabelDescription;
		public tk2dTextMesh LabelPoints;

		private tk2dTextMesh labelCoins;
		private GameObject spriteCoins;
		private GameObject spriteLabelCoinsBg;

		protected override void OnAwake()
		{
			base.OnAwake();

			LabelName = GetChildLabel("LabelName");
			LabelDescription = GetChildLabel("LabelDescription");
			LabelPoints = GetChildLabel("LabelPoints");
			labelCoins = GetChildLabel("LabelCoins");
			spriteCoins = transform.FindChild("BubbleSpriteCoins").gameObject;
			spriteLabelCoinsBg = transform.FindChild("SpriteCoinsLabelBg").gameObject;

			spriteCoins.SetActive(false);
			spriteLabelCoinsBg.SetActive(false);
		}

		public void ResetCoinsLabel()
		{
			spriteCoins.SetActive(false);
			spriteLabelCoinsBg.SetActive(false);
		}

		public void SetLabelCoinsText(string coins)
		{
			spriteCoins.SetActive(true);
			spriteLabelCoinsBg.SetActive(true);
			labelCoins.text = coins + string.Empty;
		}
	}
}
