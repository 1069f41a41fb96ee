/*
 * Describes one lobby server. The constructor fills it for the locally hosted server, and SetData
 * fills it from one semicolon-separated line of the downloaded list. URLStringForAdd and
 * URLStringForUpdate turn fields back into query strings for the add and update requests.
 * CompareTo orders entries by measured ping, so sorting puts the fastest measured servers first
 * and unmeasured ones last.
 */
using System;
using UnityEngine;

[Serializable]
public class ServerInfo : IComparable<ServerInfo>
{
	public string serverName = "";
	public string serverIP = "";
	public uint serverID;
	public bool hasPassword;
	public byte serverVisibility;
	public int gameMode;
	public string levelName = "";
	/// <summary>
	/// Stays -1 unless the constructor's levelInfo argument is given; SetData never assigns it, nor
	/// levelName or ugcLevelInfo.
	/// </summary>
	public int levelInfo = -1;
	public ulong ugcLevelInfo = 0uL;
	public ushort maxPlayers;
	public ushort numPlayers;
	public string version = "";
	public int timeUpdated;
	/// <summary>
	/// Any negative value means not measured; PingServers writes -1 on timeout or error.
	/// </summary>
	public int ping = -1;
	public const int GameModeLevel = 1;
	public const int GameModeArena = 2;
	public const int GameModeRogueLike = 3;
	public const int GameModeUGC = 4;
	/// <summary>
	/// Servers without a measured ping (negative) sort after every measured one. Two unmeasured
	/// servers compare equal.
	/// </summary>
	public int CompareTo(ServerInfo other)
	{
		if (ping < 0)
		{
			return other.ping < 0 ? 0 : 1;
		}
		if (other.ping < 0)
		{
			return -1;
		}
		// For example, 80 against 120 returns -1, so the 80 ms server sorts first.
		if (ping > other.ping)
		{
			return 1;
		}
		if (ping < other.ping)
		{
			return -1;
		}
		return 0;
	}
	public int timeStarted;
	public object data;
	public object host;
	public ServerInfo()
	{
	}
	/// <summary>
	/// serverIP, serverID and hasPassword keep their defaults here.
	/// </summary>
	public ServerInfo(string serverName, byte serverVisibility, int gameMode, string levelName, ushort maxPlayers, ushort numPlayers, string version, int levelInfo = -1, ulong ugcLevelInfo = 0uL)
	{
		this.serverName = serverName;
		this.serverVisibility = serverVisibility;
		this.gameMode = gameMode;
		this.levelName = levelName;
		this.levelInfo = levelInfo;
		this.ugcLevelInfo = ugcLevelInfo;
		this.maxPlayers = maxPlayers;
		this.numPlayers = numPlayers;
		this.version = version;
	}
	/// <summary>
	/// The version sent comes from a runtime version value, not from the version field.
	/// </summary>
	public string URLStringForAdd => "?servername=" + NetUtils.URLEncode(serverName, ';', '\\', '/') + "&haspassword=" + (hasPassword ? "1" : "0") + "&gamemode=" + gameMode + "&maxplayers=" + maxPlayers + "&numplayers=" + numPlayers + "&version=" + NetUtils.URLEncode(PaintTheTownRed.RuntimeVersion, ';', '\\', '/');
	/// <summary>
	/// timeStarted is set by AddServerCoroutine from the add response, so updates echo back what
	/// the add returned.
	/// </summary>
	public string URLStringForUpdate => "?numplayers=" + numPlayers + "&timestarted=" + timeStarted;
	public string URLStringForRemove()
	{
		return "";
	}
	public bool SetData(string dataLine)
	{
		string[] fields = dataLine.Split(';');
		if (fields.Length != 9)
		{
			Debug.LogError("Data from server does not contain expected data numer (Expected 9, Received " + fields.Length + ")");
			return false;
		}
		uint value;
		if (uint.TryParse(fields[0].Trim(' ', '\r'), out value))
		{
			serverID = value;
		}
		else
		{
			Debug.LogError("Failed to parse serverID from data: " + fields[0]);
			return false;
		}
		serverName = fields[1].Trim();
		serverIP = fields[2].Trim();
		if (uint.TryParse(fields[3].Trim(), out value))
		{
			hasPassword = value != 0;
		}
		else
		{
			Debug.LogError("Failed to parse hasPassword from data: " + fields[3]);
			return false;
		}
		if (uint.TryParse(fields[4], out value))
		{
			gameMode = (int)value;
		}
		else
		{
			Debug.LogError("Failed to parse gameMode from data: " + fields[4]);
			return false;
		}
		if (uint.TryParse(fields[5], out value))
		{
			// The ushort cast keeps only the low 16 bits, so 65536 becomes 0.
			maxPlayers = (ushort)value;
		}
		else
		{
			Debug.LogError("Failed to parse maxPlayers from data: " + fields[5]);
			return false;
		}
		if (uint.TryParse(fields[6].Trim(), out value))
		{
			numPlayers = (ushort)value;
		}
		else
		{
			Debug.LogError("Failed to parse numPlayers from data: " + fields[6]);
			return false;
		}
		version = fields[7].Trim();
		if (uint.TryParse(fields[8].Trim(), out value))
		{
			// Values above int.MaxValue become negative after this cast.
			timeUpdated = (int)value;
		}
		else
		{
			Debug.LogError("Failed to parse timeUpdated from data: " + fields[8]);
			return false;
		}
		return true;
	}
}
