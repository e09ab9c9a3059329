/*
 * Input states for throttle (accelerate, brake, idle) and steering (left, right, idle).
 */
namespace OpenCVForUnitySample
{
    public enum Control
    {
        ACCEL,
        BRAKE,
        IDLE
    }

    public enum Direction
    {
        LEFT,
        RIGHT,
        IDLE
    }
}
