/*
 * Looks up the row's buttons by name on each SetAchievements call until a name is missing, so the
 * row shows at most as many achievements as it has numbered buttons; touches are passed on to
 * ButtonListener.
 */
using System;
using TaldaRio;
using TaldaRio.Extensions;

// One row of achievements of a subcategory: an optional category title and a button per achievement
// ("Achievement0", "Achievement1" ...); the ones not achieved yet are dimmed.
public class WidgetAchievementsBar : Node
{
	public tk2dTextMesh LabelCategory;
	public Action<Button, AchievementExt, bool> ButtonListener;

	protected override void OnAwake()
	{
		base.OnAwake();
		if (LabelCategory == null)
		{
			LabelCategory = GetChildLabel("LabelCategory");
		}
		if (LabelCategory != null)
		{
			LabelCategory.gameObject.SetActive(false);
		}
	}

	public void SetLabelCategoryText(string text)
	{
		LabelCategory.gameObject.SetActive(true);
		LabelCategory.text = text;
	}

	public void SetAchievements(AchievementExt[] achievements)
	{
		// With buttons Achievement0 to Achievement4 and three achievements, buttons 0 to 2 are
		// filled and 3 and 4 are hidden.
		for (int i = 0; ; i++)
		{
			Button button = GetChildButton("Achievement" + i);
			if (button == null)
			{
				break;
			}
			bool used = i < achievements.Length;
			button.gameObject.SetActive(used);
			if (!used)
			{
				continue;
			}
			AchievementExt achievement = achievements[i];
			bool last = i == achievements.Length - 1;
			button.SetOpacity(achievement.Achieved ? 1f : 0.4f);
			if (!string.IsNullOrEmpty(achievement.ImageUrl))
			{
				DownloadImage(achievement.ImageUrl, button.gameObject);
			}
			// ButtonListener is read at touch time, so it may be set after this call.
			button.OnTouched = b =>
			{
				if (ButtonListener != null)
				{
					ButtonListener(b, achievement, last);
				}
			};
		}
	}
}
