// Stands in for Rewired's Controller, Joystick and Keyboard (a joystick reports two vibration motors; vibration does nothing).
namespace Rewired
{
    public abstract class Controller { }

    public class Keyboard : Controller { }

    public class Joystick : Controller
    {
        public int vibrationMotorCount { get; set; } = 2;
        public bool supportsVibration => vibrationMotorCount > 0;
        public void SetVibration(int motorIndex, float motorLevel, float duration) { }
    }
}
