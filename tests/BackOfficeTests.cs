/*
 * Calls the back-office actions of HelpersController directly and checks both their answers and
 * the nodes, members and mails they leave behind. On success an action answers either an empty
 * text or a partial view whose model is read back. On failure it answers text naming the
 * exception. The small helpers below unwrap those results and find a node by its parent and name.
 * Nodes created by a test get a random suffix so repeated runs over the same store don't collide,
 * and nodes made for a single check are deleted at its end.
 */
using BaseProject.Controllers;
using BelvaRio.Controllers;
using Project.Repositories.auxCode;
using Project.Repositories.UmbracoRep;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using Umbraco.Core.Composing;
using Umbraco.Core.Models;
using Umbraco.Core.Models.PublishedContent;
using Umbraco.Web;
using Xunit;

namespace Site.Tests
{
    /// <summary>The back office's actions on HelpersController, over the stand-in's seed (utente 1114, guardian 2600, physio 1280).</summary>
    public class BackOfficeTests
    {
        readonly HelpersController helpers = new HelpersController();

        public BackOfficeTests() => SmtpSink.Start();

        static string Text(ActionResult r) => ((ContentResult)r).Content;
        static T Model<T>(ActionResult r) => (T)((PartialViewResult)r).Model;
        static IPublishedContent Child(int parent, string name) => UmbracoRepository.GetChildrenByParentId(parent).SingleOrDefault(x => x.Name == name);
        static string Udi(int id) => UmbracoRepository.GetNodeById_GuidUdi(id).ToString();
        /// <summary>
        /// Appends the first six characters of a new Guid, so Child finds exactly one node with the
        /// name even after earlier runs.
        /// </summary>
        static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

        [Fact]
        public void GetData_finds_the_member_by_key()
        {
            Assert.Equal("Ok", Text(helpers.GetData()));
        }

        [Fact]
        public void NovaConsulta_books_an_appointment_under_the_physio()
        {
            string titulo = Unique("Reavaliação");
            var post = new NovaConsultaPost { fisioterapeuta_id = 1280, utente_id = 1114, titulo = titulo, motivo_da_consulta = "Torcicolo", data_ano = "2026", data_mes = "12", data_dia = "3", data_hora = "9", data_minutos = "15" };

            Assert.Equal("", Text(helpers.NovaConsulta(post)));

            IPublishedContent consulta = Child(1280, titulo);
            // The parts were sent without leading zeros (3, 9, 15) and still give 3 December 2026
            // at 09:15.
            Assert.Equal(new DateTime(2026, 12, 3, 9, 15, 0), consulta.Value<DateTime>("data"));
            Assert.Equal(1114, consulta.Value<IPublishedContent>("utente").Id);
            Assert.Equal("Torcicolo", consulta.Value<string>("motivoDaConsulta"));
        }

        [Fact]
        public void NovaConsulta_for_an_unknown_utente_answers_the_error_and_publishes_nothing()
        {
            string titulo = Unique("Sem utente");
            // No utente has id 999999. The action answers the exception text instead of throwing,
            // and no appointment is published.
            string answer = Text(helpers.NovaConsulta(new NovaConsultaPost { fisioterapeuta_id = 1280, utente_id = 999999, titulo = titulo }));

            Assert.Contains("NullReferenceException", answer);
            Assert.Null(Child(1280, titulo));
        }

        [Fact]
        public void Utentes_Get_filters_by_name_and_counts_pages()
        {
            // The upper-case partial text still matches the seeded utente, so matching ignores
            // case and needs only part of the name. One match with page size 10 gives one page.
            var table = Model<Utentes_To_View_Table>(helpers.Utentes_Get("TOMÁS SIL", 10));

            Utente_To_View_Item item = Assert.Single(table.lista);
            Assert.Equal(1114, item.id);
            Assert.Equal("Marta Silva", item.encarregado_de_educacao);
            Assert.Equal(1, table.pages_count);
            Assert.Equal(1, table.items_count);

            // A utente saved without a guardian must still be listed, with a null guardian name.
            IContent semEncarregado = UmbracoRepository.CreateContentParentNode(1113, "utente", Unique("Sem encarregado"));
            UmbracoRepository.SaveAndPublishContentNode(semEncarregado);
            Assert.Null(Assert.Single(Model<Utentes_To_View_Table>(helpers.Utentes_Get(semEncarregado.Name, 10)).lista).encarregado_de_educacao);
            UmbracoRepository.DeleteNode(semEncarregado.Id);
            // A page size of 0 is not refused up front; the answer is the text of an
            // OverflowException.
            Assert.Contains("OverflowException", Text(helpers.Utentes_Get("silva", 0)));
        }

        [Fact]
        public void Utentes_Get_without_text_pages_every_utente()
        {
            // With page size 1, pages_count must equal the number of utentes under 1113, and the
            // list must come back sorted by name.
            var table = Model<Utentes_To_View_Table>(helpers.Utentes_Get(null, 1));

            Assert.Equal(UmbracoRepository.GetChildrenByParentId(1113).Count, table.items_count);
            Assert.Equal(table.items_count, table.pages_count);
            Assert.Equal(table.lista.Select(x => x.nome).OrderBy(x => x), table.lista.Select(x => x.nome));
        }

        [Fact]
        public void NovaNotificacao_saves_the_notification_and_mails_each_guardian()
        {
            string titulo = Unique("Férias");
            NovoUtenteComEncarregado(out string email);
            int utenteId = Child(1113, UtenteNome(email)).Id;

            // The id list has a space after the first comma and ends with a comma. The saved
            // utentes_notificacao must be the two UDIs joined by a single comma, and each utente's
            // guardian must get a mail naming the title.
            Assert.Equal("", Text(helpers.NovaNotificacao(new Nova_Notificacao_Post { titulo = titulo, descricao = "Fechados em agosto", utentes = "1114, " + utenteId + "," })));

            IPublishedContent notificacao = Child(1167, titulo);
            Assert.Equal("Fechados em agosto", notificacao.Value<string>("descricao"));
            Assert.Equal(Udi(1114) + "," + Udi(utenteId), notificacao.Value<string>("utentes_notificacao"));
            Assert.Contains(SmtpSink.To("marta.silva@example.com"), m => m.Contains(titulo));
            Assert.Contains(SmtpSink.To(email), m => m.Contains(titulo));
        }

        [Fact]
        public void NovaNotificacao_without_the_trailing_comma_logs_the_error()
        {
            string titulo = Unique("Aviso");
            string answer = Text(helpers.NovaNotificacao(new Nova_Notificacao_Post { titulo = titulo, descricao = "x", utentes = "1114" }));

            // Without the trailing comma the action fails with ArgumentOutOfRangeException and
            // saves no notification. It also logs an error node under 1134 whose erro value is the
            // same answer.
            Assert.Contains("ArgumentOutOfRangeException", answer);
            Assert.Null(Child(1167, titulo));
            Assert.Contains(UmbracoRepository.GetChildrenByParentId(1134), e => e.Name.StartsWith("NovaNotificacao: ") && e.Value<string>("erro") == answer);
        }

        [Fact]
        public void NovoDocumento_stores_the_file_as_media_and_saves_the_document()
        {
            string titulo = Unique("Exercícios de casa");
            byte[] pdf = { 0x25, 0x50, 0x44, 0x46, 1, 2, 3 };
            var form = new NameValueCollection { { "titulo", titulo }, { "sumario", "Três vezes ao dia" }, { "categoria_id", "1101" }, { "utentes", "1114," } };
            // NovoDocumento reads its fields and file from the request, so the controller gets a
            // ControllerContext built on a form request carrying the values and the file bytes.
            helpers.ControllerContext = new ControllerContext(new FormRequest(form, pdf), new RouteData(), helpers);

            Assert.Equal("", Text(helpers.NovoDocumento()));

            IPublishedContent documento = Child(1094, titulo);
            Assert.Equal("Três vezes ao dia", documento.Value<string>("sumario"));
            Assert.Equal(Udi(1101), documento.Value<string>("categoria"));
            Assert.Equal(Udi(1114), documento.Value<string>("utentes_documento"));
            string url = documento.Value<string>("ficheiro");
            Assert.Contains(UmbracoRepository.GetChildrenByParentId(1094), x => x.Id == documento.Id);
            // The ficheiro value is a site-relative URL under /media. Trimming its leading slash
            // and joining it to the base directory finds the written file, whose bytes must equal
            // those posted.
            Assert.Equal(pdf, File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, url.TrimStart('/'))));
        }

        static string UtenteNome(string email) => "Utente de " + email;

        ActionResult NovoUtenteComEncarregado(out string email)
        {
            email = SmtpSink.NewAddress();
            return helpers.NovoUtente(new NovoUtentePost { utente_nome = UtenteNome(email), utente_data_de_nascimento = "2026-05-01", enc_educacao_nome = "Enc " + email, enc_educacao_email = email, enc_educacao_telemovel = "910000000" });
        }

        [Fact]
        public void NovoUtente_with_a_new_guardian_creates_the_member_and_mails_the_password()
        {
            Assert.Equal("", Text(NovoUtenteComEncarregado(out string email)));

            IMember member = Current.Services.MemberService.GetByEmail(email);
            Assert.Equal(email, member.Username);
            Assert.Equal("910000000", member.GetValue<string>("telemovel"));
            Assert.Equal("Todas", member.GetValue<string>("notificacoes"));
            // The generated password is kept encrypted on the member. Decrypted it is five digits,
            // and the same digits appear in the mail sent to the new guardian.
            string password = AuxFunctions.Decrypt(member.GetValue<string>("passwordEncrypted"));
            Assert.Matches("^[0-9]{5}$", password);
            Assert.Contains(SmtpSink.To(email), m => m.Contains(password));

            IPublishedContent utente = Child(1113, UtenteNome(email));
            Assert.Equal("2026-05-01", utente.Value<string>("dataDeNascimento"));
            Assert.Equal(member.Id, utente.Value<IPublishedContent>("encarregadoDeEducacao").Id);
        }

        [Fact]
        public void NovoUtente_with_an_existing_guardian_links_it_and_refuses_a_repeated_name()
        {
            string nome = Unique("Inês Silva");
            var post = new NovoUtentePost { utente_nome = nome, utente_data_de_nascimento = "2025-12-24", encarregado_de_educacao_id = 2600 };

            Assert.Equal("", Text(helpers.NovoUtente(post)));
            Assert.Equal("Marta Silva", Child(1113, nome).Value<IPublishedContent>("encarregadoDeEducacao").Name);

            // Posting the same name again answers a NullReferenceException and leaves only one
            // utente starting with that name under 1113.
            Assert.Contains("NullReferenceException", Text(helpers.NovoUtente(post)));
            Assert.Single(UmbracoRepository.GetChildrenByParentId(1113), x => x.Name.StartsWith(nome));
        }

        [Fact]
        public void EncarregadoDeEducacaoExiste_answers_by_email()
        {
            // The lookup ignores case, so the mixed-case address still finds the seeded guardian.
            Assert.Equal("1", Text(helpers.EncarregadoDeEducacaoExiste("Marta.Silva@example.com")));
            Assert.Equal("0", Text(helpers.EncarregadoDeEducacaoExiste("nobody@example.com")));
        }

        [Fact]
        public void ConsultasGetByUtente_lists_the_utente_appointments_with_their_physio()
        {
            var consultas = Model<List<Consulta>>(helpers.ConsultasGetByUtente(1114));

            Consulta inicial = Assert.Single(consultas, c => c.titulo == "Avaliação inicial");
            Assert.Equal("Ana Costa", inicial.terapeuta);
            Assert.Equal(new DateTime(2026, 10, 5, 10, 30, 0), inicial.data);
            Assert.Equal("Plagiocefalia posicional", inicial.motivo_da_consulta);
        }

        [Fact]
        public void ConsultasGetByFilters_keeps_the_date_range()
        {
            // The seeded appointment on 5 October 2026 at 10:30 falls inside a range ending on 31
            // October. A range starting on 6 October leaves it out.
            Assert.Contains(Model<List<Consulta>>(helpers.ConsultasGetByFilters(1114, "2026-10-01", "2026-10-31")), c => c.titulo == "Avaliação inicial");
            Assert.DoesNotContain(Model<List<Consulta>>(helpers.ConsultasGetByFilters(1114, "2026-10-06", "2026-10-31")), c => c.titulo == "Avaliação inicial");

            IContent semUtente = UmbracoRepository.CreateContentParentNode(1280, "consulta", Unique("Sem utente"));
            UmbracoRepository.SaveAndPublishContentNode(semUtente);
            // An end date of 2026-10-05 still keeps the 10:30 appointment of that day. A
            // consultation with no utente under the same physio must not break the filter.
            Assert.Contains(Model<List<Consulta>>(helpers.ConsultasGetByFilters(1114, "2026-10-01", "2026-10-05")), c => c.titulo == "Avaliação inicial");
            UmbracoRepository.DeleteNode(semUtente.Id);
        }
    }
}
