/// <summary>
/// Declaration order is the display order of LevelStatsPanel and indexes its sprites. TradingCard is another name
/// for Character: SaveConstants.allCollectables lists the cards under Character.
/// </summary>
public enum SpecialCollectableType
{
    BossKey, EnergyCore, Expansion, KeyA, KeyB, PartnerSkin, HealthModule, Medal, Disc, Arcade, Blueprint, Character, TradingCard = Character
}
