using System;
using UnityEngine;

namespace SoltaVex.Core
{
	/// <summary>
	/// The player's id on this install. It is made once and kept in PlayerPrefs, so it stays the
	/// same across launches; the local save is encrypted with it.
	/// </summary>
	public static class PlayerID
	{
		private const string KEY_PLAYER_ID = "player_id";

		public static string GetPlayerID()
		{
			string playerId = PlayerPrefs.GetString(KEY_PLAYER_ID, string.Empty);
			if (string.IsNullOrEmpty(playerId))
			{
				playerId = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(KEY_PLAYER_ID, playerId);
				PlayerPrefs.Save();
			}
			return playerId;
		}
	}
}
