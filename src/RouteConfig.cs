/*
 * Maps URLs to controller actions: .axd handler requests are skipped, and other paths split into
 * controller, action and an optional id, so an empty path reaches Home/Index and /Products/Marine
 * reaches ProductsController.Marine.
 */
using System;
using System.Web.Mvc;
using System.Web.Mvc.Ajax;
using System.Web.Routing;

namespace NorneTro
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                "Default", // Route name
                "{controller}/{action}/{id}", // URL with parameters
                new { controller = "Home", action = "Index", id = UrlParameter.Optional } // Parameter defaults
            );

        }
    }
}
