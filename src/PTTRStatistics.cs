/// <summary>
/// Registers six all-time counters and six per-level counters with Statistics, each starting at
/// zero. The string constants are the names the counters are registered under. Each per-level
/// counter gives its matching all-time counter's name as the last argument.
/// </summary>
public class PTTRStatistics
{
    /* All time stats */
    public const string Stat_TotalKills = "TotalKills";
    public const string Stat_TotalDeaths = "TotalDeaths";
    public const string Stat_TotalThrows = "TotalThrows";
    public const string Stat_TotalLightAttacks = "TotalLightAttacks";
    public const string Stat_TotalStrongAttacks = "TotalStrongAttacks";
    public const string Stat_TotalHeadshots = "TotalHeadshots";
    
    /* Per level stats */
    public const string Stat_LevelKills = "LevelKills";
    public const string Stat_LevelDeaths = "LevelDeaths";
    public const string Stat_LevelThrows = "LevelThrows";
    public const string Stat_LevelLightAttacks = "LevelLightAttacks";
    public const string Stat_LevelStrongAttacks = "LevelStrongAttacks";
    public const string Stat_LevelHeadshots = "LevelHeadshots";

    public void InitStatistics()
    {
        // The all-time counters pass true for both flags and no linked name.
        Statistics.SetupStatistic(Stat_TotalKills, 0, true, true, null);
        Statistics.SetupStatistic(Stat_TotalDeaths, 0, true, true, null);
        Statistics.SetupStatistic(Stat_TotalThrows, 0, true, true, null);
        Statistics.SetupStatistic(Stat_TotalLightAttacks, 0, true, true, null);
        Statistics.SetupStatistic(Stat_TotalStrongAttacks, 0, true, true, null);
        Statistics.SetupStatistic(Stat_TotalHeadshots, 0, true, true, null);

        // The per-level counters differ from the all-time ones only in passing false as the fourth
        // argument and in naming their all-time counterpart.
        Statistics.SetupStatistic(Stat_LevelKills, 0, true, false, Stat_TotalKills);
        Statistics.SetupStatistic(Stat_LevelDeaths, 0, true, false, Stat_TotalDeaths);
        Statistics.SetupStatistic(Stat_LevelThrows, 0, true, false, Stat_TotalThrows);
        Statistics.SetupStatistic(Stat_LevelLightAttacks, 0, true, false, Stat_TotalLightAttacks);
        Statistics.SetupStatistic(Stat_LevelStrongAttacks, 0, true, false, Stat_TotalStrongAttacks);
        Statistics.SetupStatistic(Stat_LevelHeadshots, 0, true, false, Stat_TotalHeadshots);
    }
}
