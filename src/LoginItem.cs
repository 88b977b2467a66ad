/*
 * Holds the user name, password and device id of a login as plain settable properties with no
 * checks.
 */
using Callevel.dal.Repositories.members;
using Project.Repositories.auxCode;
using Project.Repositories.MobileApp;
using Project.Repositories.UmbracoRep;
using System.Net.Http;
using System.Web;
using System.Web.Security;
using Umbraco.Core;


public class LoginItem
{
    public string UserName { get; set; }
    public string Password { get; set; }
    public string DeviceID { get; set; }  // for mobile app users
}
