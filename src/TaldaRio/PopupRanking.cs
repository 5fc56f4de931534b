/*
 * Init stores the close time, fills the prize label, starts a countdown coroutine redrawn once a
 * second and requests the ranking from the server with argument 0. The reply, subscribed in
 * RegisterServerCommands, is handed with the players array to the RankingContent widget.
 */
using System;
using System.Collections;
using Sfs2X.Entities.Data;
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio
{
	// The weekly ranking: a countdown to the next ranking close (nextRanking, server time in ms), the prize of the next
	// position (nextBenefit), and the players of the week from "ranking.ranking" {rt: [[id, nick, _, exp, level] ...]}.
	public class PopupRanking : Popup
	{
		private long nextRanking;
		private tk2dTextMesh labelTime;

		protected override void OnAwake()
		{
			base.OnAwake();
			labelTime = GetChildLabel("LabelNextRanking");
			GetChildButton("ButtonClose").Map(b => b.OnTouched = _ => Close());
		}

		protected override void RegisterServerCommands()
		{
			base.RegisterServerCommands();
			SubscribeToServerExtension("ranking.ranking", OnReceivedRanking);
		}

		public void Init(long nextRanking, Benefit nextBenefit)
		{
			this.nextRanking = nextRanking;
			tk2dTextMesh labelPrize = GetChildLabel("LabelPrize");
			if (labelPrize != null)
			{
				labelPrize.gameObject.SetActive(nextBenefit != null);
				if (nextBenefit != null)
				{
					// Coin and credit prizes show as a locale-formatted whole number; any other
					// benefit shows its localized text.
					labelPrize.text = nextBenefit.IsCoins() || nextBenefit.IsCredits()
						? Convert.ToInt64(nextBenefit.GetValue()).ToStringLocale()
						: nextBenefit.GetLocalText();
				}
			}
			StartCoroutine(Countdown());
			gameClient.RequestRankingRanking(0);
		}

		private IEnumerator Countdown()
		{
			while (true)
			{
				// Clamped at 0 so a passed close time shows zeros; e.g. 90061000 ms left gives "1d
				// 01:01:01".
				TimeSpan left = TimeSpan.FromMilliseconds(Math.Max(0, nextRanking - gameClient.AdjustedServerTime));
				if (labelTime != null)
				{
					labelTime.text = string.Format("{0}d {1:D2}:{2:D2}:{3:D2}", left.Days, left.Hours, left.Minutes, left.Seconds);
				}
				// The coroutine ends only after drawing the zero time, so the label is left at "0d
				// 00:00:00".
				if (left.Ticks == 0)
				{
					yield break;
				}
				yield return new WaitForSeconds(1f);
			}
		}

		private void OnReceivedRanking(ISFSObject obj)
		{
			ISFSArray players = obj.GetSFSArray("rt");
			WidgetRankingContent content = GetChildWidget<WidgetRankingContent>("RankingContent");
			// A reply without "rt", or a prefab without RankingContent, leaves the list unchanged.
			if (players != null && content != null)
			{
				content.Init(players, defaultZ);
			}
		}
	}
}
