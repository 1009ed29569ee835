/*
 * Declares two haptic patterns: a completed-success pattern and a light tap.
 */
namespace Services
{
    public interface IVibrateService
    {
        void CompleteSuccess();

        void TapLight();
    }
}
