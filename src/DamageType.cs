/// <summary>
/// Four damage kinds; Generic is 0, the enum's default value.
/// </summary>
public enum DamageType
{
    Generic,
    Electric,
    Flatten,
    Lava
}
