namespace Selmenex.UI
{
    /// <summary>
    /// Auto (0) takes the template's position; still Automatic when shown, DialogPanel picks Top or Bottom.
    /// </summary>
    public enum DialogPosition
    {
        Auto,
        Top,
        Bottom,
        Automatic = Auto
    }
}
