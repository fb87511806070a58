namespace Selmenex.Achievements
{
	/// <summary>
	/// Lower-cased, a name is the Steam achievement name and the icon name, so names are data.
	/// </summary>
	public enum AchievementID
	{
		Tutorial, Chapter1, Chapter2, Chapter3, Chapter4, TASS, HERB, MechaKent, Kent, YouWin, EnemiesDefeated1, Speedrun1,
		AllMedals, AllDiscs, AllArcades, AllBlueprints, AllHealth, NPCRescue1, NPCRescue2, NPCRescue3, NPCRescue4,
		Punny, Speakeasy, BonusChips, ArcadeScore1, BadEnding
	}
}
