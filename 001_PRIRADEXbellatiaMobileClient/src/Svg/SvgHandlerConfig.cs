/*
 * Builds a new FFImageLoading configuration on each call, with every verbose logging flag off and
 * an SvgErrorLogger attached, so the logger mostly sees error calls.
 */
using FFImageLoading.Config;

namespace PRIRADEX.bellatia.MobileClient.Svg
{
    public static class SvgHandlerConfig
    {
        public static Configuration GetDefault()
        {
            return new Configuration()
            {
                VerboseLogging = false,
                VerbosePerformanceLogging = false,
                VerboseMemoryCacheLogging = false,
                VerboseLoadingCancelledLogging = false,
                Logger = new SvgErrorLogger()
            };
        }
    }
}
