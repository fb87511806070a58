/*
 * Eight kinds of scripted event, from Wait (0) through TimeScale (7).
 */
namespace Selmenex
{
    public enum ScriptedEventType
    {
        Wait,
        Camera,
        NPC,
        Player,
        UnityEvent,
        Audio,
        Scene,
        TimeScale
    }
}
