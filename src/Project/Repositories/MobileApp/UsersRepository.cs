/*
 * Checks a mobile app login against the member store. On success it records the device id on the
 * member, so GetByDispositivoId can find that member later.
 */
using System;
using System.Web;
using System.Web.Security;
using Callevel.dal.Repositories.members;
using Umbraco.Core.Services;
using Umbraco.Web;
using Umbraco.Core;
using Umbraco.Core.Models;
using Project.Repositories.auxCode;
using Project.Repositories.UmbracoRep;
using Umbraco.Web.Composing;

namespace Project.Repositories.MobileApp
{
    public class UsersRepository
    {
        public UsersRepository() { }


        /// <summary>
        /// The username is lowercased before lookup. The supplied password and the member's
        /// passwordEncrypted value both go through AuxFunctions.Decrypt and must match exactly. An
        /// unknown user returns false and leaves the device id unchanged.
        /// </summary>
        public static bool MobileUserValidate(string username, string password, string deviceId)
        {
            bool valida = false;
            MembersRepository _memberRp = new MembersRepository();

            // use username and password to validate user login       
            IMember member = _memberRp.GetByUserName(username.ToLower());

            if (member != null)
            {
                string pwdMember = AuxFunctions.Decrypt(member.GetValue<string>("passwordEncrypted"));
                string pwd = AuxFunctions.Decrypt(password);
                if(pwd.Equals(pwdMember))
                {
                        valida = true; 
                        UmbracoRepository.MemberSetValue(member, "deviceId", deviceId);
                }
            }

            return valida;
        }


    }
}
