/*
 * Holds the data for a member's session state and signs members in or changes their passwords
 * through ASP.NET forms authentication and the Umbraco member service. LoginModel checks
 * credentials against the membership provider before it sets the auth cookie.
 * PasswordRecoveryModel loads a member by id and then saves the new password. Each method returns
 * false when any step throws.
 */
using System.Web.Security;
using Umbraco.Core.Composing;
using Umbraco.Core.Models;
using Umbraco.Core.Services;

namespace Project.Models.Users
{
    public class MemberModel
    {
        public bool userIsOnline { get; set; }
        public IMember member { get; set; }
        public bool isAdmin { get; set; }
        public bool canAccessCurrentPage { get; set; }
        public string redirectTo { get; set; }
    }

    public class LoginModel
    {
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Reads the credentials from the model argument, not from this instance's properties. The
        /// cookie is set only when the membership provider accepts the pair. It is non-persistent,
        /// so it lasts for the browser session.
        /// </summary>
        public bool ForceLoggin(LoginModel model)
        {
            bool ret = false;

            try
            {
                if (Membership.ValidateUser(model.Username, model.Password))
                {
                    FormsAuthentication.SetAuthCookie(model.Username, false);
                    ret = true;
                }
            }
            catch
            {

            }

            return ret;



        }

        /// <summary>
        /// Sets the session auth cookie for the given name without checking a password. It returns
        /// false only if setting the cookie throws.
        /// </summary>
        public bool ForceLogginUsername(string Username)
        {
            bool ret = false;

            try
            {
                FormsAuthentication.SetAuthCookie(Username, false);
                ret = true;
            }
            catch
            {

            }

            return ret;



        }
    }

    public class PasswordRecoveryModel
    {
        public string email { get; set; }

        /// <summary>
        /// Fetches the member by id and then saves the new password on it. A missing member or a
        /// rejected password ends in the catch, and the result stays false.
        /// </summary>
        public bool ChangeMemberPassword(int userId, string pwd)
        {
            bool ret = false;
            IMemberService memberService = Current.Services.MemberService;

            try
            {
                
                IMember userLog = memberService.GetById(userId);

                memberService.SavePassword(userLog, pwd);

                ret = true;
            }
            catch
            {

            }

            return ret;
        }

        
    }
}
