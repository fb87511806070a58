/*
 * A level entrance needs PlayerExitOnSceneLoad; any MonoBehaviour already supplies
 * isActiveAndEnabled.
 */
namespace Selmenex
{
    public interface ILevelEntrance
    {
        bool isActiveAndEnabled { get; }
        void PlayerExitOnSceneLoad();
    }
}
