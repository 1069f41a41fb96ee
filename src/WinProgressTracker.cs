/// <summary>
/// The number of wins a game is played to. LevelMusic keeps one music layer for each, which the
/// level editor's music logic addresses as layers 1 to 7.
/// </summary>
public static class WinProgressTracker
{
    public const int WinsPerGame = 7;
}
