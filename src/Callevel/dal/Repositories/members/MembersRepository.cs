/*
 * Wraps member lookups: instance methods use the Umbraco member service taken from Current at
 * construction, while static methods use the ASP.NET Membership provider or an entity data context
 * that keeps one photo row per member id. Several methods read the signed-in identity from
 * HttpContext.Current, so they need a live request and return false, null or an empty list for
 * anonymous users. Device ids saved at mobile login are later matched by GetByDispositivoId, and
 * its failures are logged as content nodes through UmbracoRepository.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Collections.Generic;
using Umbraco.Web;
using Umbraco.Core.Services;
using Umbraco.Core.Models;
using Umbraco.Core.Composing;
using Project.Repositories.auxCode;
using Project.Repositories.UmbracoRep;
using BelvaRio;

// instructions
// https://our.umbraco.com/Documentation/Reference/Querying/MemberService-Queries/

namespace Callevel.dal.Repositories.members
{


    #region MemberRepository
    /// <summary>
    /// Groups a member with online, admin and page-access flags and a redirect target.
    /// </summary>
    public class MemberModel
    {
        public bool userIsOnline { get; set; }
        public IMember member { get; set; }
        public bool isAdmin { get; set; }
        public bool canAccessCurrentPage { get; set; }
        public string redirectTo { get; set; }
    }
    #endregion

    public class MembersRepository
    {
        #region Constructor
        IMemberService _memberService;
        public MemberModel memberModel { get; set; }

        public MembersRepository()
        {
            _memberService = Current.Services.MemberService;
        }
        #endregion
        /// <summary>
        /// True only when the current request's identity is authenticated; it needs a current
        /// HttpContext.
        /// </summary>
        public bool UserIsOnline()
        {
            bool validaLogin = false;
            if (System.Web.HttpContext.Current.User.Identity.IsAuthenticated)
            {
                validaLogin = true;
            }
            return validaLogin;
        }

        /// <summary>
        /// Scans every user the Membership provider returns and stops at the first whose name
        /// matches ignoring case and whose IsOnline flag is set, so "Ana" matches "ana" only while
        /// that user counts as online.
        /// </summary>
        public static bool MemberIsOnline(string username)
        {
            bool validaLogin = false;
            MembershipUserCollection users = Membership.GetAllUsers();

            foreach (MembershipUser m in users)
            {
                if (m.IsOnline && m.UserName.ToLower().Equals(username.ToLower()))
                {
                    // Utilizador online                
                    validaLogin = true;
                    break;
                }
            }
            return validaLogin;
        }

        /// <summary>
        /// Returns the photo bytes, or null when no row exists; the first query tests for a row and
        /// the second reads it.
        /// </summary>
        public static byte[] MemberFotoGet(int umbracoMemberId)
        {
            byte[] foto = null;

            using (var db = new AdcEntities())
            {

                foto = db.tblUsersFoto.Where(x => x.umbracoMemberId == umbracoMemberId).FirstOrDefault() == null ? null : db.tblUsersFoto.Where(x => x.umbracoMemberId == umbracoMemberId).First().foto;

            }

            return foto;
        }

        /// <summary>
        /// Inserts or overwrites the member's photo row, and a null or empty array leaves the
        /// database untouched. A new row gets the current local time as its creation date, while an
        /// existing row keeps its date and only its bytes change.
        /// </summary>
        public static void MemberFotoUpdate(int umbracoMemberId, byte[] foto)
        {

            if (foto != null && foto.Length > 0)
            {
                using (var db = new AdcEntities())
                {

                    var fObj = db.tblUsersFoto.Where(x => x.umbracoMemberId == umbracoMemberId).FirstOrDefault();

                    if (fObj == null)
                    {
                        db.tblUsersFoto.Add(new tblUsersFoto() { dateCrated = DateTime.Now, umbracoMemberId = umbracoMemberId, foto = foto });

                    }
                    else
                    {
                        fObj.foto = foto;
                    }

                    db.SaveChanges();
                }

            }

        }

        /// <summary>
        /// Finds the member by the authenticated identity's name, or returns null when anonymous.
        /// </summary>
        public IMember GetCurrentUser()
        {
            IMember currentUser = null;
            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                currentUser = _memberService.GetByUsername(System.Web.HttpContext.Current.User.Identity.Name);
            }
            return currentUser;
        }
        public List<IMember> GetAllMembers()
        {
            return _memberService.GetAllMembers().ToList();
        }
        public IMember GetById(int id)
        {
            return _memberService.GetById(id);
        }
        public IMember GetByUserName(string username)
        {
            return _memberService.GetByUsername(username);
        }
        public IMember GetByProperty(string alias, string value)
        {
            return _memberService.GetMembersByPropertyValue(alias, value).FirstOrDefault();
        }

        /// <summary>
        /// Loads every member and returns the first whose deviceId equals the value exactly, case
        /// included; members without a deviceId are skipped. Null comes back on no match and after
        /// an exception.
        /// </summary>
        public IMember GetByDispositivoId(string value)
        {
            try
            {
                var items = this.GetAllMembers();
                foreach (var i in items)
                {
                    if (i.GetValue<string>("deviceId")?.Equals(value) == true)
                    {
                        return i;
                    }
                }

            }
            catch (Exception ex)
            {
                // Logs the exception as an errorLog node under parent 1134, named with a generated
                // reference, with the text in its erro property. If a published child already has
                // that name, CreateContentParentNode returns null and the next two calls do
                // nothing, so no entry is written.
                IContent errorLogRoot = UmbracoRepository.CreateContentParentNode(1134, "errorLog", "GetByDispositivoId() -> " + AuxFunctions.GenerateReferencia());
                errorLogRoot = UmbracoRepository.SetContentChildrenNode(errorLogRoot, "erro", ex.ToString());
                UmbracoRepository.SaveAndPublishContentNode(errorLogRoot);

            }

            return null;
        }


        public IMember GetByEmail(string email)
        {
            return _memberService.GetByEmail(email);
        }
        /// <summary>
        /// False when anonymous; otherwise asks the Roles provider about the signed-in name.
        /// </summary>
        public bool UserIsInGroup(string role)
        {

            bool valida = false;

            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                valida = Roles.IsUserInRole(HttpContext.Current.User.Identity.Name, role);
            }

            return valida;

        }

        public List<string> GetGroups()
        {

            List<string> grps = new List<string>();

            if (HttpContext.Current.User.Identity.IsAuthenticated)
            {
                grps = Roles.GetRolesForUser(HttpContext.Current.User.Identity.Name).ToList();
            }
            return grps;

        }

        public List<string> GetGroupsByUser(string username)
        {

            return Roles.GetRolesForUser(username).ToList();

        }

        /// <summary>
        /// The role argument goes where the member service expects a member type alias. The member
        /// is only created in memory here; UmbracoRepository.CreateMember saves it afterwards.
        /// </summary>
        public IMember NewMember(string username, string email, string name, string role)
        {
            return _memberService.CreateMember(username, email, name, role);

        }

       
    }
}
