/*
 * Holds only the user name for a logout, as a plain settable property with no checks.
 */
using Callevel.dal.Repositories.members;
using Project.Repositories.auxCode;
using Project.Repositories.MobileApp;
using Project.Repositories.UmbracoRep;
using System.Net.Http;
using System.Web;
using System.Web.Security;
using Umbraco.Core;
using Umbraco.Web;


public class LogoutItem
{
    public string UserName { get; set; }

}
