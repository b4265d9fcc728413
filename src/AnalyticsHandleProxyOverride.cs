using Microsoft.Phone.Info;
using Nokia.Analytics;

namespace Regulatory
{
    /// <summary>
    /// Analytics proxy that also carries the bundle size, cache limit and language handed to the
    /// library when the instance is requested.
    /// </summary>
    public class AnalyticsHandleProxyOverride : AnalyticsHandleAsyncProxy
    {
        public AnalyticsHandleProxyOverride(int minBundleSize, string language)
        {
            this.MinimumBundleSize = minBundleSize;
            // This overload always sets the cache limit to zero; use the three-argument
            // constructor to allow cached bundles.
            this.MaximumBundlesInCache = 0;
            this.ApplicationLanguage = language;
        }

        public AnalyticsHandleProxyOverride(int minBundleSize, int maxBundles, string language)
        {
            this.MinimumBundleSize = minBundleSize;
            this.MaximumBundlesInCache = maxBundles;
            this.ApplicationLanguage = language;
        }

        /// <summary>
        /// Gets or sets the minimum bundle size.
        /// </summary>
        public int MinimumBundleSize { get; set; }
        /// <summary>
        /// Gets or sets the maximum bundles in cache.
        /// </summary>
        public int MaximumBundlesInCache { get; set; }
        /// <summary>
        /// Gets or sets the application language.
        /// </summary>
        public string ApplicationLanguage { get; set; }
    }
}
