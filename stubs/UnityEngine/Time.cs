/*
 * Stand-in for the engine's Time: the host that plays the engine's part sets the frame number and
 * the unscaled time once per frame.
 */
namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; set; }

        public static float unscaledTime { get; set; }
    }
}
