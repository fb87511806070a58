/*
 * Declares no named values, so a SpeechStyle holds a bare integer, zero by default.
 */
namespace Selmenex.UI
{
    public enum SpeechStyle
    {
    }
}
