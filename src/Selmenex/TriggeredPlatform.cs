namespace Selmenex
{
    /// <summary>
    /// The main game's triggered platform: the Donkey-Kent one plus MoveToIndex.
    /// </summary>
    public class TriggeredPlatform : DKTriggeredPlatform
    {
        /// <summary>
        /// Moves to points[index] as a trigger would; the next trigger goes on from there.
        /// </summary>
        public void MoveToIndex(int index)
        {
            _targetIndex = index;
            _speed = (acceleration > 0.0f) ? 0.0f : speed;
            _state = index;
            if (soundOnMove) soundOnMove.Play();
            moving = true;
            onMovementTriggered?.Invoke();
        }
    }
}
