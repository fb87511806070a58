// Stands in for Steamworks.Callback<T> and GameOverlayActivated_t (no Steam client here, so a callback is never dispatched).
namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        public static Callback<T> Create(DispatchDelegate func) { return new Callback<T>(); }
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }
}
