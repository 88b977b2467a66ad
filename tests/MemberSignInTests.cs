/*
 * Signs members in through LoginModel inside a simulated ASP.NET request, then checks cookies,
 * online state, password changes and group membership. The constructor starts the mail sink and
 * the hosting setup and opens a request. It then creates a new guardian through NovoUtente and
 * recovers the generated password by decrypting the member's stored encrypted copy. xUnit builds a
 * new instance for each test, so every test gets its own guardian and its own request. A sign-in
 * only writes the forms cookie, so tests that need the signed-in user copy its ticket into
 * HttpContext.Current.User.
 */
using BelvaRio.Controllers;
using Callevel.dal.Repositories.members;
using Project.Models.Users;
using Project.Repositories.auxCode;
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using Umbraco.Core.Composing;
using Umbraco.Core.Models;
using Xunit;

namespace Site.Tests
{
    /// <summary>Members' sign-in, online state and groups, inside a request, for a guardian made by NovoUtente.</summary>
    public class MemberSignInTests
    {
        readonly MembersRepository members = new MembersRepository();
        readonly IMember guardian;
        readonly string password;

        public MemberSignInTests()
        {
            // Both calls only trigger one-time static setup: the sink must be listening so mail
            // sent during the tests reaches it, and hosting must be marked before System.Web reads
            // its configuration.
            SmtpSink.Start();
            Hosting.Start();
            NewRequest();
            string email = SmtpSink.NewAddress();
            new HelpersController().NovoUtente(new NovoUtentePost { utente_nome = "Utente de " + email, enc_educacao_nome = "Enc " + email, enc_educacao_email = email });
            guardian = Current.Services.MemberService.GetByEmail(email);
            // NovoUtente keeps the password encrypted on the member, so decrypting it yields the
            // password ForceLoggin accepts.
            password = AuxFunctions.Decrypt(guardian.GetValue<string>("passwordEncrypted"));
        }

        /// <summary>
        /// Creates a fresh HttpContext with empty response cookies, so each call discards the
        /// previous request's cookies and user.
        /// </summary>
        static void NewRequest() =>
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", AppDomain.CurrentDomain.BaseDirectory, "", "", new StringWriter()));

        static bool SignIn(string username, string password) => new LoginModel().ForceLoggin(new LoginModel { Username = username, Password = password });

        /// <summary>The request's user, as forms authentication reads it from the cookie the sign-in set.</summary>
        static void UseCookie()
        {
            HttpCookie cookie = HttpContext.Current.Response.Cookies.Get(FormsAuthentication.FormsCookieName);
            // The ticket is decrypted from the cookie's value, and the principal gets no roles, so
            // group checks depend on the repository alone.
            HttpContext.Current.User = new GenericPrincipal(new FormsIdentity(FormsAuthentication.Decrypt(cookie.Value)), new string[0]);
        }

        [Fact]
        public void ForceLoggin_takes_the_saved_password_sets_the_cookie_and_puts_the_member_online()
        {
            // A wrong password returns false and sets neither a cookie nor the online state.
            Assert.False(SignIn(guardian.Username, password + "0"));
            Assert.False(MembersRepository.MemberIsOnline(guardian.Username));
            Assert.DoesNotContain(FormsAuthentication.FormsCookieName, HttpContext.Current.Response.Cookies.AllKeys);

            Assert.True(SignIn(guardian.Username, password));
            // The member is still found online with an upper-cased username, so the check ignores
            // case.
            Assert.True(MembersRepository.MemberIsOnline(guardian.Username.ToUpper()));
            Assert.Contains(FormsAuthentication.FormsCookieName, HttpContext.Current.Response.Cookies.AllKeys);
        }

        [Fact]
        public void ChangeMemberPassword_replaces_the_password_for_ForceLoggin()
        {
            Assert.True(new PasswordRecoveryModel().ChangeMemberPassword(guardian.Id, "nova-palavra"));

            // Once the password is changed, the old one fails.
            Assert.False(SignIn(guardian.Username, password));
            Assert.True(SignIn(guardian.Username, "nova-palavra"));
        }

        [Fact]
        public void Groups_are_the_member_groups()
        {
            Assert.Equal(new[] { "Encarregados" }, members.GetGroupsByUser("marta.silva@example.com"));
            Assert.Empty(members.GetGroupsByUser(guardian.Username));
        }

        [Fact]
        public void A_request_of_the_signed_in_member_knows_the_member_and_its_groups()
        {
            // An identity with an empty name is not authenticated, so the repository sees no
            // current member.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(""), new string[0]);
            Assert.False(members.UserIsOnline());
            Assert.Null(members.GetCurrentUser());

            SignIn(guardian.Username, password);
            UseCookie();
            Assert.True(members.UserIsOnline());
            Assert.Equal(guardian.Id, members.GetCurrentUser().Id);
            Assert.False(members.UserIsInGroup("Encarregados"));

            // Sets a known password on member 2600 so that the following sign-in with that
            // username can succeed.
            new PasswordRecoveryModel().ChangeMemberPassword(2600, "marta-1");
            // A new request keeps UseCookie from picking up the guardian's cookie instead of the
            // new one.
            NewRequest();
            SignIn("marta.silva@example.com", "marta-1");
            UseCookie();
            Assert.True(members.UserIsInGroup("Encarregados"));
            Assert.Equal(new[] { "Encarregados" }, members.GetGroups());
        }
    }
}
