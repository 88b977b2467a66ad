/*
 * Drives the mobile app's API controller the way the app would, against data created through the
 * back-office helpers. xUnit builds a new instance for each test, so the constructor registers a
 * new child and guardian with a fresh mail address, and each test gets its own device id. The
 * guardian is then looked up by that address, and the child by name under node 1113. The tests log
 * in, read the profile, notifications, contacts, news and chats, and check both what the API
 * answers and what it wrote back onto the member.
 */
using BaseProject.Controllers;
using BelvaRio.Controllers;
using Project.Repositories.UmbracoRep;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Results;
using Umbraco.Core.Composing;
using Umbraco.Core.Models;
using Xunit;

namespace Site.Tests
{
    /// <summary>The mobile app's API (BaseAPIController), for a guardian registered through NovoUtente.</summary>
    public class AppApiTests
    {
        /// <summary>
        /// Request and Configuration are set by hand because the controller is built outside the
        /// Web API pipeline, which would otherwise supply them.
        /// </summary>
        readonly BaseAPIController api = new BaseAPIController { Request = new HttpRequestMessage(), Configuration = new HttpConfiguration() };
        readonly HelpersController helpers = new HelpersController();
        readonly IMember guardian;
        readonly int child;
        readonly string device = "device-" + Guid.NewGuid().ToString("N");

        public AppApiTests()
        {
            Database.Start();
            SmtpSink.Start();
            string email = SmtpSink.NewAddress();
            helpers.NovoUtente(new NovoUtentePost { utente_nome = "Filho de " + email, utente_data_de_nascimento = "2026-01-02", enc_educacao_nome = "Enc " + email, enc_educacao_email = email });
            // The stub's member service hands back its stored entity rather than a copy, so later
            // reads of guardian's values see what the API wrote, such as deviceId.
            guardian = Current.Services.MemberService.GetByEmail(email);
            child = UmbracoRepository.GetChildrenByParentId(1113).Single(x => x.Name == "Filho de " + email).Id;
        }

        /// <summary>
        /// The username is sent in upper case, so every login here also checks that the API matches
        /// usernames regardless of case. A login succeeds in these tests when given the member's
        /// passwordEncrypted value itself, not the plain password.
        /// </summary>
        IHttpActionResult Login(string password) =>
            api.Login(new LoginItem { UserName = guardian.Username.ToUpper(), Password = password, DeviceID = device });

        [Fact]
        public void Login_answers_the_profile_with_the_child_and_its_appointments()
        {
            helpers.NovaConsulta(new NovaConsultaPost { fisioterapeuta_id = 1282, utente_id = child, titulo = "Primeira", motivo_da_consulta = "Refluxo", data_ano = "2026", data_mes = "11", data_dia = "30", data_hora = "14", data_minutos = "00" });

            var profile = Assert.IsType<OkNegotiatedContentResult<Utilizador>>(Login(guardian.GetValue<string>("passwordEncrypted"))).Content;

            Assert.Equal(guardian.Id, profile.UmbracoMemberId);
            Assert.Equal(device, guardian.GetValue<string>("deviceId"));
            Bebe bebe = Assert.Single(profile.Bebes);
            Assert.Equal(child, bebe.id);
            Consulta consulta = Assert.Single(bebe.consultas);
            Assert.Equal("Rui Matos", consulta.terapeuta);
            Assert.Equal(new DateTime(2026, 11, 30, 14, 0, 0), consulta.data);
        }

        [Fact]
        public void Login_with_a_wrong_password_is_refused()
        {
            // A refused login must leave the member's deviceId unset.
            Assert.IsType<UnauthorizedResult>(Login(Project.Repositories.auxCode.AuxFunctions.Encrypt("00000")));
            Assert.Null(guardian.GetValue<string>("deviceId"));
        }

        [Fact]
        public void GetPerfil_finds_the_guardian_by_device_or_username_and_Logout_forgets_the_device()
        {
            Login(guardian.GetValue<string>("passwordEncrypted"));
            Assert.Equal(guardian.Id, api.GetPerfil(device).UmbracoMemberId);
            Assert.Equal(device, api.GetPerfil(null, guardian.Username).DispositivoId);

            api.Logout(new LogoutItem { UserName = guardian.Username });

            // After Logout the device no longer finds the guardian. The profile comes back empty,
            // with id 0 and no Bebes, and the lookup by username shows an empty device id rather
            // than null.
            Assert.Equal(0, api.GetPerfil(device).UmbracoMemberId);
            Assert.Null(api.GetPerfil(device).Bebes);
            Assert.Equal("", api.GetPerfil(null, guardian.Username).DispositivoId);
        }

        [Fact]
        public void NotificacaoLida_turns_the_notification_read()
        {
            Login(guardian.GetValue<string>("passwordEncrypted"));
            helpers.NovoUtente(new NovoUtentePost { utente_nome = "Irmão " + device, utente_data_de_nascimento = "2024-01-02", encarregado_de_educacao_id = guardian.Id });
            int irmao = UmbracoRepository.GetChildrenByParentId(1113).Single(x => x.Name == "Irmão " + device).Id;
            // The id list ends with a comma, as NovaNotificacao needs. Both of the guardian's
            // children are named, yet the guardian must see the notification only once.
            helpers.NovaNotificacao(new Nova_Notificacao_Post { titulo = "Aviso " + device, descricao = "Traga a manta", utentes = child + "," + irmao + "," });
            Notificacao n = Assert.Single(api.GetNotificacoes(device));
            Assert.False(n.isLida);

            api.NotificacaoLida(new NotificacaoControlo { notificacaoId = n.id, memberId = guardian.Id });

            Assert.True(Assert.Single(api.GetNotificacoes(device)).isLida);
        }

        [Fact]
        public void GetContactos_and_GetNoticias_read_their_nodes()
        {
            OutrosContactos c = api.GetContactos();
            Assert.Equal("210000001", c.telefone_1);
            Assert.Equal("https://instagram.example/clinic", c.instagram);

            Noticia noticia = Assert.Single(api.GetNoticias());
            Assert.Equal("https://news-portal.example/media/seed/prematuridade.jpg", noticia.imageUrl);
            Assert.Equal("17.11.2026", noticia.data);
            Assert.Equal("09:05", noticia.hora);

            // A news node without an image must give an empty imageUrl. It is deleted at the end
            // so that the Single call above still finds only the seeded news the next time.
            IContent semImagem = UmbracoRepository.CreateContentParentNode(1090, "noticia", "Sem imagem " + device);
            UmbracoRepository.SaveAndPublishContentNode(UmbracoRepository.SetContentChildrenNode(semImagem, "dataHora", "2026-12-01 10:00:00"));
            Assert.Equal("", api.GetNoticias().Single(x => x.titulo == semImagem.Name).imageUrl);
            UmbracoRepository.DeleteNode(semImagem.Id);
        }

        [Fact]
        public void ChatMensagem_joins_the_guardian_message_to_the_physio_chat()
        {
            Login(guardian.GetValue<string>("passwordEncrypted"));
            // The physio writes first, so the chat already exists. ChatMensagem then adds the
            // guardian's reply, and the senders come back in that order.
            helpers.NovaMensagem(new Chat_Mensagem_Post_By_Fisio { encarregado_de_educacao_id = guardian.Id, fisio_id = 1280, mensagem = "Como está?" });

            List<Chat> chats = api.ChatMensagem(new Chat_Mensagem_Post { memberId = guardian.Id, dispositivoId = device, fisioterapeuta_nome = "Ana Costa", mensagem = "Melhor, obrigado" });

            Chat chat = Assert.Single(chats);
            Assert.Equal(new[] { "Ana Costa", guardian.Name }, chat.mensagens.Select(m => m.from_nome));
            Assert.Equal("https://clinic.example/media/seed/ana-costa.jpg", chat.fisio_foto_url);
            Assert.Equal(chat.mensagens.Count, Assert.Single(api.GetChats(device)).mensagens.Count);
        }
    }
}
