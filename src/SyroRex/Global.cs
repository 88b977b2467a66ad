/*
 * The site's application class (named by Global.asax): registers the route at which the CMS serves
 * its API controllers, answering JSON, then the MVC routes.
 */
using System.Web;
using System.Web.Http;
using System.Web.Routing;

namespace SyroRex
{
    public class Global : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(config =>
            {
                config.Routes.MapHttpRoute("UmbracoApi", "umbraco/api/{controller}/{action}/{id}", new { id = RouteParameter.Optional });
                config.Formatters.Remove(config.Formatters.XmlFormatter);
            });
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }
    }
}
