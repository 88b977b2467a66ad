/*
 * Stand-in for the CMS's membership and role providers: ASP.NET Membership and Roles over the
 * stand-in's members. A member's password is the one SavePassword saved; a valid sign-in records the
 * activity that makes the member online; a member's groups are its roles. What the site never
 * calls is not supported.
 */
using System;
using System.Linq;
using System.Web.Security;
using Umbraco.Core;

namespace Umbraco.Web.Security
{
    public class MemberMembershipProvider : MembershipProvider
    {
        /// <summary>
        /// Unlike Umbraco's membership provider, this stub checks only the password. It does not
        /// refuse unapproved or locked-out members and does not count failed attempts.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            var member = (Entity)Core.Composing.Current.Services.MemberService.GetByUsername(username);
            if (member?.PasswordHash == null || member.PasswordHash != Store.Hash(member, password)) return false;
            member.LastActivity = DateTime.Now;
            return true;
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            var all = Store.Members().ToList();
            var users = new MembershipUserCollection();
            foreach (Entity m in all.Skip(pageIndex * pageSize).Take(pageSize))
                users.Add(new MembershipUser(Name, m.Username, m.Id, m.Email, null, null, true, false, m.CreateDate, m.LastActivity, m.LastActivity, m.CreateDate, DateTime.MinValue));
            totalRecords = all.Count;
            return users;
        }

        public override string ApplicationName { get => "/"; set => throw new NotSupportedException(); }
        public override bool EnablePasswordReset => false;
        public override bool EnablePasswordRetrieval => false;
        public override int MaxInvalidPasswordAttempts => throw new NotSupportedException();
        public override int MinRequiredNonAlphanumericCharacters => throw new NotSupportedException();
        public override int MinRequiredPasswordLength => throw new NotSupportedException();
        public override int PasswordAttemptWindow => throw new NotSupportedException();
        public override MembershipPasswordFormat PasswordFormat => MembershipPasswordFormat.Hashed;
        public override string PasswordStrengthRegularExpression => throw new NotSupportedException();
        public override bool RequiresQuestionAndAnswer => false;
        public override bool RequiresUniqueEmail => false;
        /// <summary>
        /// These members throw NotSupportedException in this stub, while Umbraco's provider
        /// implements them against the member service, for example CreateUser, GetUser and
        /// ChangePassword.
        /// </summary>
        public override bool ChangePassword(string username, string oldPassword, string newPassword) => throw new NotSupportedException();
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) => throw new NotSupportedException();
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) => throw new NotSupportedException();
        public override bool DeleteUser(string username, bool deleteAllRelatedData) => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) => throw new NotSupportedException();
        public override int GetNumberOfUsersOnline() => throw new NotSupportedException();
        public override string GetPassword(string username, string answer) => throw new NotSupportedException();
        public override MembershipUser GetUser(string username, bool userIsOnline) => throw new NotSupportedException();
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) => throw new NotSupportedException();
        public override string GetUserNameByEmail(string email) => throw new NotSupportedException();
        public override string ResetPassword(string username, string answer) => throw new NotSupportedException();
        public override bool UnlockUser(string userName) => throw new NotSupportedException();
        public override void UpdateUser(MembershipUser user) => throw new NotSupportedException();
    }

    public class MemberRoleProvider : RoleProvider
    {
        public override string[] GetRolesForUser(string username) =>
            ((Entity)Core.Composing.Current.Services.MemberService.GetByUsername(username))?.Groups.ToArray() ?? new string[0];

        public override bool IsUserInRole(string username, string roleName) => GetRolesForUser(username).Contains(roleName, StringComparer.OrdinalIgnoreCase);

        public override string ApplicationName { get => "/"; set => throw new NotSupportedException(); }
        /// <summary>
        /// Role management throws here, while Umbraco's role provider creates, deletes and lists
        /// member groups.
        /// </summary>
        public override void AddUsersToRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override void CreateRole(string roleName) => throw new NotSupportedException();
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) => throw new NotSupportedException();
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) => throw new NotSupportedException();
        public override string[] GetAllRoles() => throw new NotSupportedException();
        public override string[] GetUsersInRole(string roleName) => throw new NotSupportedException();
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) => throw new NotSupportedException();
        public override bool RoleExists(string roleName) => throw new NotSupportedException();
    }
}
