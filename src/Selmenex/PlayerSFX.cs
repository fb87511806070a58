namespace Selmenex
{
    /// <summary>
    /// Indexes the player's SFXSource clips, so the order must match that list.
    /// </summary>
    public enum PlayerSFX
    {
        Jump, DoubleJump, FailJump, Land, Hurt, Die, Shoot, SideDash, GroundPound, RocketBoost, Impact1, Impact2, Confused
    }
}
