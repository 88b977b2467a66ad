/*
 * Checks the actions whose data lives in the AdcEntities database rather than in the content
 * store: chats between a physio and a guardian, the guardian list built from those chats, and
 * member photos. Each test creates guardians with fresh mail addresses, so rows left by earlier
 * runs never match them. It then reads back both the action's model and the database tables.
 */
using BaseProject.Controllers;
using BelvaRio;
using BelvaRio.Controllers;
using Callevel.dal.Repositories.members;
using Project.Repositories.UmbracoRep;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.Mvc;
using Umbraco.Core.Models;
using Xunit;

namespace Site.Tests
{
    /// <summary>The actions that keep their data in the AdcEntities database (MariaDB).</summary>
    public class ChatTests
    {
        readonly HelpersController helpers = new HelpersController();

        public ChatTests() => Database.Start();

        static IMember Encarregado(string nome)
        {
            string email = SmtpSink.NewAddress();
            // The name includes the fresh address, so it differs on every run, which keeps the
            // name checks below unambiguous.
            return UmbracoRepository.CreateMember(nome + " " + email, email, email, "12345");
        }

        Chat Mensagem(IMember encarregado, int fisio, string texto) =>
            (Chat)((PartialViewResult)helpers.NovaMensagem(new Chat_Mensagem_Post_By_Fisio { encarregado_de_educacao_id = encarregado.Id, fisio_id = fisio, fisio_nome = "?", mensagem = texto })).Model;

        [Fact]
        public void NovaMensagem_creates_the_chat_once_and_ChatGet_returns_its_messages()
        {
            IMember marta = Encarregado("Marta");
            Mensagem(marta, 1282, "Bom dia");
            // Waits over a second so the second message gets a later time than the first even at
            // one-second precision, fixing their order.
            Thread.Sleep(1100);
            Chat chat = Mensagem(marta, 1282, "Traga a manta");

            // The chat shows the physio's name from node 1282, not the posted fisio_nome.
            Assert.Equal("Rui Matos", chat.fisio);
            Assert.Equal(marta.Name, chat.encarregado_de_educacao);
            Assert.Equal(new[] { "Bom dia", "Traga a manta" }, chat.mensagens.Select(m => m.texto));
            Assert.All(chat.mensagens, m => { Assert.Equal("Rui Matos", m.from_nome); Assert.Equal(marta.Name, m.to_nome); });
            Assert.Equal("Traga a manta", chat.ultima_mensagem_texto);
            Assert.Equal(DateTime.Now.ToString("dd'/'MM'/'yyyy"), chat.ultima_mensagem_data);
            Assert.Matches("^[0-2][0-9]:[0-5][0-9]$", chat.ultima_mensagem_hora);
            // Two messages must still share one chat row for the guardian.
            using (var ctx = new AdcEntities())
                Assert.Single(ctx.tblChats.Where(x => x.enc_educacao_id == marta.Id));

            var got = (Chat)((PartialViewResult)helpers.ChatGet(1282, "Rui Matos", marta.Id)).Model;
            Assert.Equal(chat.id, got.id);
            Assert.Equal(2, got.mensagens.Count);
        }

        [Fact]
        public void NovaMensagem_to_an_unknown_guardian_answers_the_error()
        {
            // -1 is no member's id, so the action answers the text of a NullReferenceException
            // instead of a chat.
            var answer = (ContentResult)helpers.NovaMensagem(new Chat_Mensagem_Post_By_Fisio { encarregado_de_educacao_id = -1, fisio_id = 1282, mensagem = "Perdida" });

            Assert.Contains("NullReferenceException", answer.Content);
        }

        [Fact]
        public void EncarregadosDeEducacaoByFisio_lists_the_guardians_in_chat_by_name()
        {
            IMember ze = Encarregado("Zé"), ana = Encarregado("Ana");
            Mensagem(ze, 1280, "Olá");
            Mensagem(ana, 1280, "Olá");

            var l = (List<DropdownListItem>)((PartialViewResult)helpers.EncarregadosDeEducacaoByFisio(1280)).Model;

            // The guardians come back sorted by name, each with its member id as the value.
            Assert.Equal(l.Select(x => x.text).OrderBy(x => x), l.Select(x => x.text));
            Assert.Contains(l, x => x.value == ze.Id.ToString() && x.text == ze.Name);
            Assert.Contains(l, x => x.value == ana.Id.ToString() && x.text == ana.Name);
        }

        [Fact]
        public void MemberFotoUpdate_inserts_then_replaces_the_photo()
        {
            IMember member = Encarregado("Foto");
            MembersRepository.MemberFotoUpdate(member.Id, new byte[] { 1, 2, 3 });
            MembersRepository.MemberFotoUpdate(member.Id, new byte[] { 4, 5 });
            // An empty photo leaves the previous one in place, and the updates keep a single row
            // for the member.
            MembersRepository.MemberFotoUpdate(member.Id, new byte[0]);

            Assert.Equal(new byte[] { 4, 5 }, MembersRepository.MemberFotoGet(member.Id));
            using (var ctx = new AdcEntities())
                Assert.Single(ctx.tblUsersFoto.Where(x => x.umbracoMemberId == member.Id));
            // A member with no photo row gives null.
            Assert.Null(MembersRepository.MemberFotoGet(-1));
        }
    }
}
