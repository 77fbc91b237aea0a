/*
 * Leaderboard row that fills the rank, name, score and floor labels from one entry.
 */
using UnityEngine; 
using UnityEngine.UI;

public class PopupLeaderboardEntry : PopupBaseButton<PopupLeaderboardEntry> {
	public Text rankLabel;
	public Text nameLabel;
	public Text scoreLabel;
	public Text floorLabel;
	
	protected LeaderboardEntry _entry;

	public PopupLeaderboardEntry SetEntry(LeaderboardEntry entry) { 
		_entry = entry;
		
		// The row for the signed-in Steam user is yellow and every other row is white; the other
		// three labels copy the name label's colour.
		if (entry.userId == Steamworks.SteamUser.GetSteamID().m_SteamID) {
			nameLabel.color = Color.yellow;
		} else {
			nameLabel.color = Color.white;
		}
		
		rankLabel.color = nameLabel.color;
		rankLabel.text = _entry.rank + string.Empty;
		
		nameLabel.text = _entry.userName;
		
		scoreLabel.color = nameLabel.color;
		scoreLabel.text = _entry.score + string.Empty;
		
		floorLabel.color = nameLabel.color;
		floorLabel.text = _entry.floor + string.Empty;
		
		return this; 
	}
}
