/*
 * Registers the MVC routes: requests for .axd handlers are skipped, and all other requests map to
 * controller/action/id, defaulting to Home, Index and an optional id.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace SyroRex
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
