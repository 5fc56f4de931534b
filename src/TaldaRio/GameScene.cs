using System;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio
{
	// In-game scene of a multiplayer room: keeps the room's players, the absent mode and the final points.
	public class GameScene : BaseGameScene
	{
		public bool FeaturesGameRanking = true;

		public event Action<List<UserVariables>> OnPlayerListUpdated;

		public bool ManualAbsentActive { get; set; }

		public bool FeaturesAusentMode
		{
			get { return HasManualAbsent; }
		}

		// Game not started yet and seats left in the room.
		public bool IsWaitingForUsers
		{
			get { return !gameStarted && maxPlayersGame > 0 && PlayerList.Count < maxPlayersGame; }
		}

		public int[] FinalPoints { get; protected set; }

		private WidgetPlayerBox[] playerBoxes;

		// The versus intro of a created game is showing: the game waits for it.
		public bool DuelPopupShowing { get; private set; }

		protected override void RegisterServerCommands()
		{
			base.RegisterServerCommands();
			SubscribeToServerEvent(SFSEvent.USER_ENTER_ROOM, c => RefreshPlayerList());
			SubscribeToServerEvent(SFSEvent.USER_EXIT_ROOM, c => RefreshPlayerList());
			SubscribeToServerExtension("game.manualAbsent", OnReceivedManualAbsent);
			SubscribeToServerExtension("game.points", p => FinalPoints = p.GetIntArray("points"));
		}

		// The server has the player away (game.manualAbsent): the away overlay shows until its Ready button brings it back.
		private void OnReceivedManualAbsent(ISFSObject p)
		{
			ManualAbsentActive = p.GetBool("manualAbsent");
			if (ManualAbsentActive)
				OpenPopupUnique<PopupManualAbsent>();
		}

		protected override void OnRoomJoin()
		{
			base.OnRoomJoin();
			Room room = gameClient.GetLastJoinedRoom();
			maxPlayersGame = room == null ? 0 : room.MaxUsers;
			RefreshPlayerList();
		}

		// A created game (with a bet) not started yet opens its waiting room; it closes when the game starts ($GS).
		protected override void OnStart()
		{
			base.OnStart();
			Room room = gameClient.GetLastJoinedRoom();
			if (room == null || !room.IsGame || gameClient.GetRoomVariables("r") == null)
				return;
			maxPlayersGame = room.MaxUsers;
			RefreshPlayerList();
			long bet = gameClient.GetRoomBetCoins();
			if (bet > 0 && gameClient.GetRoomGameStarted() == null)
				OpenPopup<PopupWaitingUsers>(p => p.Init(room.MaxUsers, gameClient.GetRoomPairs(), gameClient.GetRoomFast(), gameClient.GetRoomRounds(), gameClient.GetRoomMaxPoints(), bet));
			else if (bet > 0)
				OpenDuelPopup();
		}

		protected override void OnRoomChangedVariable(Sfs2X.Entities.Variables.RoomVariable var, string varName)
		{
			base.OnRoomChangedVariable(var, varName);
			if (varName == "$GS")
			{
				ClosePopup<PopupWaitingUsers>();
				RefreshPlayerList();
				OpenDuelPopup();
			}
			else if (varName == "r")
				RefreshPlayerList();
		}

		protected override void OnUserChangedVariable(Sfs2X.Entities.Variables.UserVariable var, string varName)
		{
			base.OnUserChangedVariable(var, varName);
			RefreshPlayerList();
		}

		// Rebuilds PlayerList from the users of the joined game room, in user-id order.
		public void RefreshPlayerList()
		{
			Room room = gameClient.GetLastJoinedRoom();
			PlayerList.Clear();
			if (room != null)
			{
				List<User> users = new List<User>(room.UserList);
				users.Sort((a, b) => a.Id.CompareTo(b.Id));
				foreach (User user in users)
				{
					SFSUser sfsUser = user as SFSUser;
					if (sfsUser == null)
						continue;
					UserVariables vars = new UserVariables(user.Id);
					List<string> names = new List<string>();
					foreach (var v in user.GetVariables())
						names.Add(v.Name);
					vars.UpdateUser(sfsUser, names);
					PlayerList.Add(vars);
				}
			}
			numPlayersGame = PlayerList.Count;
			SeatPlayerBoxes();
			if (OnPlayerListUpdated != null)
				OnPlayerListUpdated(PlayerList);
		}

		// Puts the first players in the scene's player boxes (PlayerBox0..), shown only when seated.
		private void SeatPlayerBoxes()
		{
			if (playerBoxes == null)
			{
				playerBoxes = GetComponentsInChildren<WidgetPlayerBox>(true);
				foreach (WidgetPlayerBox box in playerBoxes)
					box.Init(this);
			}
			bool pairs = gameClient.GetRoomVariables("r") != null && gameClient.GetRoomPairs();
			for (int i = 0; i < playerBoxes.Length; i++)
			{
				if (i < PlayerList.Count)
					playerBoxes[i].UpdateUserVariables(PlayerList[i], pairs);
				playerBoxes[i].gameObject.SetActive(i < PlayerList.Count);
			}
		}

		// A created game has started: the versus intro that fits its players (pairs, 2, 3 or 4) shows their boxes.
		private void OpenDuelPopup()
		{
			List<GameObject> boxes = new List<GameObject>();
			foreach (WidgetPlayerBox box in playerBoxes)
				boxes.Add(box.gameObject);
			if (gameClient.GetRoomPairs())
				OpenDuelPopup<PopupGameDuelVsPairs>(boxes);
			else if (PlayerList.Count >= 4)
				OpenDuelPopup<PopupGameDuelVs4>(boxes);
			else if (PlayerList.Count == 3)
				OpenDuelPopup<PopupGameDuelVs3>(boxes);
			else
				OpenDuelPopup<PopupGameDuelVs2>(boxes);
		}

		private void OpenDuelPopup<T>(List<GameObject> boxes) where T : PopupGameDuel
		{
			OpenPopupUnique<T>(p => p.Init(boxes));
			DuelPopupShowing = true;
		}

		// The versus intro has ended: the game goes on.
		public virtual void OnDuelPopupFinished()
		{
			DuelPopupShowing = false;
			gameStopped = false;
		}
	}
}
