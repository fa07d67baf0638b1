using UnityEngine;
using System.Collections;


[System.Serializable]
public class RuntimeStatsData
{
	/// <summary>
	/// Number ot total plays
	/// </summary>
	public int numPlays = 0;

	/// <summary>
	/// # of times player switched the leader
	/// </summary>
	public int switchedLeader = 0;

	/// <summary>
	/// # of times player opened or closed a door
	/// </summary>
	public int openedDoors = 0;

	/// <summary>
	/// Total distance walked by the player
	/// </summary>
	public float walkedDistance = 0.0f;

	/// <summary>
	/// Number of NPCs killed
	/// </summary>
	public int npcKills = 0;

	public RuntimeStatsData()
	{}

	/// <summary>
	/// Copies every field, so the snapshot keeps its values when the live stats change later.
	/// </summary>
	public RuntimeStatsData(RuntimeStatsData old)
	{
		numPlays = old.numPlays;
		switchedLeader = old.switchedLeader;
		openedDoors = old.openedDoors;
		walkedDistance = old.walkedDistance;
		npcKills = old.npcKills;
	}

	/// <summary>
	/// Calculate the difference between two sets of stats
	/// </summary>
	public static RuntimeStatsData delta(RuntimeStatsData oldData, RuntimeStatsData newData)
	{
		// numPlays is left at zero in the result, since only the four counters below are
		// differenced.
		RuntimeStatsData stats = new RuntimeStatsData();
		stats.switchedLeader = newData.switchedLeader - oldData.switchedLeader;
		stats.openedDoors = newData.openedDoors - oldData.openedDoors;
		stats.walkedDistance = newData.walkedDistance - oldData.walkedDistance;
		stats.npcKills = newData.npcKills - oldData.npcKills;
		return stats;
	}
}


public class RuntimeStats : MonoBehaviour
{
	public static RuntimeStatsData data;

	public RuntimeStatsData _data;

	void Awake()
	{
		// Set in Awake, which runs before any Start, so Start methods that read RuntimeStats.data
		// see the inspector-assigned instance.
		data = _data;
	}

	void Start ()
	{
		_data.numPlays = PlayerPrefs.GetInt("numPlays", 0);
		_data.switchedLeader = PlayerPrefs.GetInt("switchedLeader", 0);
		_data.openedDoors = PlayerPrefs.GetInt("openedDoors", 0);
		// walkedDistance is stored as an int, so only the whole part survives a save and reload.
		_data.walkedDistance = PlayerPrefs.GetInt("walkedDistance", 0);
		_data.npcKills = PlayerPrefs.GetInt("npcKills", 0);
		
		// Saves every 60 seconds as well as on quit, so an abrupt exit loses at most about a
		// minute of stats.
		StartCoroutine(_saveStats());
	}

	void OnApplicationQuit()
	{
		_saveAll();
	}

	IEnumerator _saveStats()
	{
		while (true)
		{
			yield return new WaitForSeconds(60.0f);
			
			_saveAll();
		}
	}

	void _saveAll()
	{
		PlayerPrefs.SetInt("numPlays", _data.numPlays);
		PlayerPrefs.SetInt("switchedLeader", _data.switchedLeader);
		PlayerPrefs.SetInt("openedDoors", _data.openedDoors);
		// The cast truncates, so 12.9 is saved as 12.
		PlayerPrefs.SetInt("walkedDistance", (int)_data.walkedDistance);
		PlayerPrefs.SetInt("npcKills", _data.npcKills);
	}
}
