/*
 * Builds a parent's profile from an Umbraco member, found either by the device id stored on the
 * member or by username, and attaches each linked child's clinical record and appointment list,
 * read from published content nodes. UtilizadorNew drives the flow: it copies member fields, then
 * BebesGet scans child nodes under a fixed parent and, for each child, ConsultasByBebeGet gathers
 * appointment nodes from every physio node. Both readers catch their own exceptions, publish the
 * exception text as a new content node and return whatever list they hold. Logout blanks the
 * stored device id, which is the only key the device lookup matches on. The other classes are
 * property bags, and only Consulta sets defaults.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Umbraco.Web;
using System.Data;
using Project.Repositories.UmbracoRep;
using System.Web.Security;
using Callevel.dal.Repositories.members;
using Umbraco.Core.Models;
using Umbraco.Core.Models.PublishedContent;
using Project.Repositories.auxCode;

namespace BaseProject.Controllers
{
    public class Utilizador
    {
        /// <summary>
        /// Copied as stored from the member's "passwordEncrypted" property; nothing here encrypts
        /// or checks it.
        /// </summary>
        public string PasswordEncrypted { get; set; }
        public int UmbracoMemberId { get; set; }
        public string Nome { get; set; }
        public string Email { get; set; }
        public string Telemovel {get; set;}
        public string Notas {get; set;}
        /// <summary>
        /// On the device path this echoes the argument; on the username path it is read back from
        /// the member, so it is empty after Logout.
        /// </summary>
        public string DispositivoId { get; set; }
        public string Username { get; set; }
        public byte[] FotoByteArray { get; set; }

        /// <summary>
        /// Stays null when no member is found; an empty list when the member has no linked children
        /// or the read failed.
        /// </summary>
        public List<Bebe> Bebes { get; set; }
        /// <summary>
        /// Holds "Todas" whenever the member's "notificacoes" property is empty, otherwise the
        /// stored text unchanged.
        /// </summary>
        public string Notificacoes { get; set; }

        /// <summary>
        /// UtilizadorNew returns a separate object, so the instance it is called on keeps these
        /// defaults.
        /// </summary>
        public Utilizador() { }

        /// <summary>
        /// Device id wins over username: with both given, only the device lookup runs, even if it
        /// finds nothing. A miss returns an object holding just the two arguments, UmbracoMemberId
        /// 0 and Bebes null.
        /// </summary>
        public Utilizador UtilizadorNew(string DispositivoId, string Username)
        {
            MembersRepository memberRep = new MembersRepository();
            Utilizador utilizador = new Utilizador
            {
                DispositivoId = DispositivoId,
                Username = Username
            };

            if (!string.IsNullOrEmpty(DispositivoId))
            {
                var umbracoMember = memberRep.GetByProperty("deviceId", DispositivoId);
                // Both the null check and Id > 0 must pass before any field is filled; otherwise
                // the bare object from above is returned.
                if (umbracoMember != null && umbracoMember.Id > 0)
                {
                    utilizador.UmbracoMemberId = umbracoMember.Id;
                    utilizador.Nome = umbracoMember.Name;
                    // Email is the lower-cased member username, so username and email are the same
                    // value here.
                    utilizador.Email = umbracoMember.Username.ToLower();
                    utilizador.DispositivoId = DispositivoId;
                    utilizador.FotoByteArray = MembersRepository.MemberFotoGet(umbracoMember.Id);
                    utilizador.PasswordEncrypted = umbracoMember.GetValue<string>("passwordEncrypted");
                    // Loads every child record and, per child, every appointment, so one profile
                    // load scans all child and appointment nodes.
                    utilizador.Bebes = BebesGet(umbracoMember.Id);
                    utilizador.Telemovel = umbracoMember.GetValue<string>("telemovel");
                    utilizador.Notas = umbracoMember.GetValue<string>("notas");
                    // An empty property maps to "Todas"; any non-empty stored string passes
                    // through as is.
                    utilizador.Notificacoes = (string.IsNullOrEmpty(umbracoMember.GetValue<string>("notificacoes"))) ? "Todas" : umbracoMember.GetValue<string>("notificacoes");
                }
            }
            else if (!string.IsNullOrEmpty(Username))
            {
                // The username is lower-cased before lookup, the same form Email is returned in.
                var umbracoMember = memberRep.GetByUserName(Username.ToLower());
                if(umbracoMember != null && umbracoMember.Id > 0)
                {
                    utilizador.UmbracoMemberId = umbracoMember.Id;
                    utilizador.Nome = umbracoMember.Name;
                    utilizador.Email = umbracoMember.Username.ToLower();
                    // Unlike the device path, the device id comes from the member, so it is empty
                    // when the member is logged out.
                    utilizador.DispositivoId = umbracoMember.GetValue<string>("deviceId");
                    utilizador.FotoByteArray = MembersRepository.MemberFotoGet(umbracoMember.Id);
                    utilizador.PasswordEncrypted = umbracoMember.GetValue<string>("passwordEncrypted");
                    utilizador.Bebes = BebesGet(umbracoMember.Id);
                    utilizador.Telemovel = umbracoMember.GetValue<string>("telemovel");
                    utilizador.Notas = umbracoMember.GetValue<string>("notas");
                    utilizador.Notificacoes = (string.IsNullOrEmpty(umbracoMember.GetValue<string>("notificacoes"))) ? "Todas": umbracoMember.GetValue<string>("notificacoes");
                }
            }

            return utilizador;
        }

        /// <summary>
        /// Returns the children whose "encarregadoDeEducacao" picker points at the given member id;
        /// on any exception the error is logged and an empty list is returned, because bebes is
        /// only replaced after the whole projection succeeds.
        /// </summary>
        private List<Bebe> BebesGet(int encarregadoDeEducacaoId)
        {
            List<Bebe> bebes = new List<Bebe>();
            try
            {
                int nodeParentId = 1113;
                // Both conditions drop nodes without a picked parent, so the Id comparison below
                // never reads a null picker value.
                var bebesList = UmbracoRepository.GetChildrenByParentId(nodeParentId).Where(x => x.HasValue("encarregadoDeEducacao") && x.Value<IPublishedContent>("encarregadoDeEducacao") != null).ToList();
                if (bebesList.Count > 0)
                {
                    //filter by EncarregadoDeEducacao
                    var bebesListFiltered = bebesList.Where(x => x.Value<IPublishedContent>("encarregadoDeEducacao").Id == encarregadoDeEducacaoId).ToList();
                    if (bebesListFiltered.Count > 0)
                    {
                        // foto_url is "" when the node has no "foto", otherwise a fixed host
                        // prefix plus the media Url. The three mostrar_seccao flags are read as
                        // booleans, letting each section be hidden independently of its data.
                        bebes = bebesListFiltered.Select(p1 => new Bebe
                        {
                            id = p1.Id,
                            nome = AuxFunctions.CleanName(p1.Name),
                            data_de_nascimento = p1.Value<string>("dataDeNascimento"),
                            foto_url = (!p1.HasValue("foto")) ? "" : "https://clinic.example" + p1.Value<IPublishedContent>("foto").Url(),
                            consultas = ConsultasByBebeGet(p1.Id),
                            gravidez = new Consulta_Gravidez
                            {
                                como_decorreu_o_parto = p1.Value<string>("parto"),
                                complicacoes_no_parto = p1.Value<string>("complicacoesNoPartoText"),
                                complicacoes_no_parto_sim_nao = p1.Value<string>("complicacoesNoParto"),
                                problemas = p1.Value<string>("Problemas"),
                                semanas = p1.Value<string>("semanas")
                            },
                            outros_dados = new Consulta_Outros_Dados
                            {
                                avaliacao_auditiva = p1.Value<string>("avaliacaoAuditiva"),
                                diagnostico = p1.Value<string>("diagnosticoMedicoText"),
                                diagnostico_medico = p1.Value<string>("diagnosticoMedico"),
                                idade_no_primeiro_dia_de_fisio = p1.Value<string>("idadeNo1DiaDeFisioterapia"),
                                indice_assimetria_aboboda_craniana = p1.Value<string>("indiceDeAssimetriaAbobodaCraniana"),
                                indice_craniano = p1.Value<string>("indiceCraniano"),
                                indice_de_apgar = p1.Value<string>("indiceDeApgar"),
                                perimetro_cefalico = p1.Value<string>("perimetroCefalico"),
                                se_prematura_idade = p1.Value<string>("sePrematuraIdadeCorrigida"),
                            },
                            avaliacao_estrutural = new Consulta_Avaliacao_Estrutural
                            {
                                avaliacao_de_reflexos = p1.Value<string>("avaliacaoDeReflexos"),
                                avaliacao_do_desenvolvimento = p1.Value<string>("avaliacaoDoDesenvolvimento"),
                                bacia = p1.Value<string>("bacia"),
                                cervical = p1.Value<string>("cervical"),
                                coxa = p1.Value<string>("coxa"),
                                cranio_fontanelas = p1.Value<string>("cranioFontanelas"),
                                cranio_suturas = p1.Value<string>("cranioSuturas"),
                                diafragma = p1.Value<string>("diafragma"),
                                dorsal = p1.Value<string>("dorsal"),
                                lombar = p1.Value<string>("lombar"),
                                pe = p1.Value<string>("pe"),
                                perna = p1.Value<string>("perna"),
                            },
                            mostrar_seccao_av_estrutural = p1.Value<bool>("mostrar_seccao_av_estrutural"),
                            mostrar_seccao_gravidez = p1.Value<bool>("mostrar_seccao_gravidez"),
                            mostrar_seccao_outros_dados = p1.Value<bool>("mostrar_seccao_outros_dados")
                        }).ToList();
                    }
                }
            }
            catch (Exception err)
            {
                // Logs by creating an "errorLog" node under node 1134, named with a generated
                // reference, storing the full exception text in "erro", then saving and publishing
                // it.
                IContent erroContentNode = UmbracoRepository.CreateContentParentNode(1134, "errorLog", "Function BebesGet() - Log " + AuxFunctions.GenerateReferencia());
                erroContentNode = UmbracoRepository.SetContentChildrenNode(erroContentNode, "erro", err.ToString());
                UmbracoRepository.SaveAndPublishContentNode(erroContentNode);
            }
            return bebes;
        }

        /// <summary>
        /// Walks every physiotherapist node under 1279 and collects that physiotherapist's children
        /// whose "utente" picker equals the child id and that have a "data" value. Each
        /// physiotherapist's matches are appended in turn, so the list is not sorted overall:
        /// physiotherapist A with day 10 and day 3 and B with day 7 yields day 10, day 3, day 7.
        /// </summary>
        private List<Consulta> ConsultasByBebeGet(int node_bebe_id)
        {
            List<Consulta> consultas = new List<Consulta>();
            try
            {
                int nodeParentId = 1279;
                var fisioterapeutas = UmbracoRepository.GetChildrenByParentId(nodeParentId);
                if(fisioterapeutas.Count > 0)
                {
                    foreach(var fisioterapeuta in fisioterapeutas)
                    {
                        // Requiring "data" here lets the date sort below rely on every node having
                        // a value.
                        var consultasList = UmbracoRepository.GetChildrenByParentId(fisioterapeuta.Id).Where(x => x.HasValue("utente") && x.Value<IPublishedContent>("utente") != null && x.HasValue("data")).ToList();
                        if (consultasList.Count > 0)
                        {
                            //filter by bebe
                            var consultasListFiltered = consultasList.Where(x => x.Value<IPublishedContent>("utente").Id == node_bebe_id).ToList();
                            if(consultasListFiltered.Count > 0)
                            {
                                // Newest first, but only within one physiotherapist.
                                var consultasListOrdered = consultasListFiltered.OrderByDescending(x => x.Value<DateTime>("data")).ToList();
                                if(consultasListOrdered.Count > 0)
                                {
                                    // terapeuta is set from the parent node's name, which is the
                                    // physiotherapist node being iterated.
                                    List<Consulta> consultasTerapeuta = consultasListOrdered.Select(p1 => new Consulta
                                    {
                                        id = p1.Id,
                                        titulo = p1.Value<string>("titulo"),
                                        data = p1.Value<DateTime>("data"),
                                        motivo_da_consulta = p1.Value<string>("motivoDaConsulta"),
                                        terapeuta = p1.Parent.Name
                                    }).ToList();

                                    // Appended per physiotherapist, so if a later one throws,
                                    // matches from earlier ones stay in the returned list.
                                    consultas.AddRange(consultasTerapeuta);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Same logging scheme as BebesGet; this catch keeps appointment errors from
                // reaching BebesGet's projection.
                IContent erroContentNode = UmbracoRepository.CreateContentParentNode(1134, "errorLog", "Function ConsultasByBebeGet() - Log " + AuxFunctions.GenerateReferencia());
                erroContentNode = UmbracoRepository.SetContentChildrenNode(erroContentNode, "erro", err.ToString());
                UmbracoRepository.SaveAndPublishContentNode(erroContentNode);
            }
            return consultas;
        }

        /// <summary>
        /// Blanking "deviceId" means a later UtilizadorNew call with that device no longer finds
        /// this member. The username is passed to the lookup without lower-casing.
        /// </summary>
        public void Logout(string Username)
        {
            MembersRepository memberRep = new MembersRepository();
            IMember umbracoMember = memberRep.GetByUserName(Username);
            // Stored as an empty string, which UtilizadorNew's IsNullOrEmpty check treats the same
            // as absent.
            UmbracoRepository.MemberSetValue(umbracoMember, "deviceId", string.Empty);
        }
    }

    /// <summary>
    /// Links a notification id to a member id with a creation time.
    /// </summary>
    public class NotificacaoControlo
    {
        public int notificacaoId { get; set; }
        public int memberId { get; set; }
        public DateTime date_created { get; set; }
    }

    /// <summary>
    /// Same shape as NotificacaoControlo, keyed by message id.
    /// </summary>
    public class MensagemControlo
    {
        public int msgId { get; set; }
        public int memberId { get; set; }
        public DateTime date_created { get; set; }
    }

    /// <summary>
    /// Registration payload, with lower-case names matching the incoming JSON fields.
    /// </summary>
    public class UtilizadorRegisto
    {
        public string email { get; set; }
        public string nome { get; set; }
        public string deviceId { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// Carries an email with a new password.
    /// </summary>
    public class UtilizadorNovaPwd
    {
        public string email { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// Keyed by username rather than email, unlike UtilizadorNovaPwd.
    /// </summary>
    public class UtilizadorAlterarPwd
    {
        public string username { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// Contact request body: first and last name, email and message text.
    /// </summary>
    public class PedidoDeContactoPostItem
    {
        public string primeiro_nome { get; set; }
        public string ultimo_nome { get; set; }
        public string email { get; set; }
        public string mensagem { get; set; }
    }

    /// <summary>
    /// One appointment as returned to the app; id is the content node id.
    /// </summary>
    public class Consulta
    {
        public DateTime data { get; set; }
        public string terapeuta { get; set; }
        public int id { get; set; }
        public string titulo { get; set; }
        public string motivo_da_consulta { get; set; }

        /// <summary>
        /// Defaults give a usable object when built without an initializer: current time and empty
        /// strings, while terapeuta stays null.
        /// </summary>
        public Consulta()
        {
            data = DateTime.Now;
            motivo_da_consulta = "";
            titulo = "";
        }
    }
}
