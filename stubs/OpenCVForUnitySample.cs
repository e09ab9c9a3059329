// Stand-in for the OpenCV for Unity webcam face-detection sample: only the static values that the
// race managers reset. The sample itself reads a camera device and is not rebuilt.
namespace OpenCVForUnitySample
{
    public class WebCamTextureAsyncDetectFaceSample
    {
        public static float BreakValue, AccelerateValue, CenterPosition;
        public static bool SetFirstTimeValues, Celebrate, Flag;
    }
}
