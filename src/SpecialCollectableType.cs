/// <summary>
/// Declaration order is the display order of LevelStatsPanel and indexes its sprites.
/// </summary>
public enum SpecialCollectableType
{
    BossKey, EnergyCore, Expansion, KeyA, KeyB, PartnerSkin, HealthModule, Medal, Disc, Arcade, Blueprint, Character, TradingCard
}
