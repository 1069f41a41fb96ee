/// <summary>
/// Holds only string constants: names for analytics events such as level results, GIF uploads and
/// power use, plus parameter keys. Because they are const, each value is copied into calling code
/// at compile time, so changing one needs callers rebuilt.
/// </summary>
public class PTTRAnalytics
{
	public const string EventLevelLoad = "LevelLoad";
	public const string EventCoopLevelStart = "CoopLevelStart";
	
	public const string EventGifUploadSuccess = "GifUploadSuccess";
	public const string EventGifUploadFail = "GifUploadFail";

	public const string EventGameStarted = "GameStarted";
	public const string EventLevelWon = "LevelWon";
	public const string EventLevelLost = "LevelLost";
	
	

	/// <summary>
	/// Kept apart from LevelWon and LevelLost, so multiplayer outcomes carry their own event names.
	/// </summary>
	public const string EventMPLevelWon = "MPLevelWon";
	public const string EventMPLevelLost = "MPLevelLost";

	public const string Power1Used = "Power1Used";
	public const string Power2Used = "Power2Used";
	public const string Power3Used = "Power3Used";

	public const string ClassPlayedBeneath = "ClassPlayedBeneath";
	public const string ClassWonBeneath = "ClassWonBeneath";
	public const string BeneathLost = "BeneathLost";
	public const string BeneathWon = "BeneathWon";

	public const string KeyGameTime = "GameTime";
	public const string KeyLevelName = "LevelName";
	/// <summary>
	/// The stored key is "GifUrl", cased differently from the constant's name.
	/// </summary>
	public const string KeyGifURL = "GifUrl";
	public const string KeyGifFailStage = "GifFailStage";
	public const string KeyKillsPercent = "KillsPercent";
	public const string KeyPlayerName = "PlayerName";
	
}
