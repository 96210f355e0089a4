// Stand-in for Microsoft.AspNet.Web.Optimization, which no registry here serves:
// only the type that BundleConfig.RegisterBundles takes. It bundles nothing.
namespace System.Web.Optimization
{
    public class BundleCollection
    {
    }
}
