using System.Web;
using System.Web.Optimization;

namespace NorneTro
{
    /// <summary>
    /// Adds nothing, so the bundle collection passed in stays unchanged.
    /// </summary>
    public class BundleConfig
    {
        // For more information on Bundling, visit http://go.microsoft.com/fwlink/?LinkId=254725
        public static void RegisterBundles(BundleCollection bundles)
        {
        }
    }
}
