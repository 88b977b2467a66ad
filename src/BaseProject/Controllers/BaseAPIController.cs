/*
 * Builds the app's notification list for one guardian and the clinic's contact details from
 * Umbraco content. Notificacoes looks up the member whose deviceId property equals the id it is
 * given. It walks the children of a fixed content node, newest first, and keeps each notification
 * whose linked utentes have that member as encarregadoDeEducacao. For each one it keeps, it asks
 * NotificacaoLida, which queries the AdcEntities database, whether the member has read it.
 * OutrosContactos copies phones, e-mails and links from another fixed content node, and both
 * classes do all their work in their constructors. BaseAPIController serves them, with the profile,
 * news and chats, to the guardians' mobile app at /umbraco/api/BaseAPI/{action}.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Mvc;
using Umbraco.Core.Models.PublishedContent;
using Umbraco.Core.Models;
using Umbraco.Web;
using System.Data;
using static Umbraco.Core.Constants;
using static Project.Repositories.UmbracoRep.UmbracoRepository;
using System.Web.UI;
using BelvaRio;
using Project.Repositories.MobileApp;
using Umbraco.Web.WebApi;

namespace BaseProject.Controllers
{
    public class Notificacoes
    {
        /// <summary>
        /// Filled only by the constructor, and left empty when no member has this device id or no
        /// notification names one of their utentes.
        /// </summary>
        public List<Notificacao> List { get; set; }
        /// <summary>
        /// All work runs here, so creating the object performs the member lookup, the content walk
        /// and one database query per matching entry.
        /// </summary>
        public Notificacoes(string DispositivoId)
        {
            Callevel.dal.Repositories.members.MembersRepository crepo = new Callevel.dal.Repositories.members.MembersRepository();
            IMember cMember = crepo.GetByProperty("deviceId", DispositivoId);
            List = new List<Notificacao>();

            List<IPublishedContent> utentes = new List<IPublishedContent>();
            // The Id > 0 check matters because a utente with no encarregadoDeEducacao is compared
            // as 0 below, so a member id of 0 would match every such utente.
            if (cMember != null && cMember.Id > 0)
            {
                // Sorting by CreateDate descending before the loop is what puts the newest
                // notifications first in List.
                var notificacoes = GetChildrenByParentId(1167).OrderByDescending(x => x.CreateDate).ToList();
                if (notificacoes.Count > 0)
                {
                    foreach (var notificacao in notificacoes)
                    {
                        // A notification without the utentes_notificacao picker yields an empty
                        // list and adds nothing.
                        utentes = notificacao.HasValue("utentes_notificacao") == true ? notificacao.Value<List<IPublishedContent>>("utentes_notificacao") : new List<IPublishedContent>();
                        if (utentes.Count > 0)
                        {
                            foreach (var utente in utentes)
                            {
                                // An entry is added for the first matching utente only, so a
                                // notification that names two children of the same guardian
                                // appears once in List.
                                if ((utente.HasValue("encarregadoDeEducacao") == true ? utente.Value<IPublishedContent>("encarregadoDeEducacao").Id : 0) == cMember.Id)
                                {
                                    // Day, month, hour and minute are zero-padded by hand to two
                                    // digits: day 5 becomes 05 and day 12 stays 12, while the year
                                    // is left unpadded.
                                    string dia = notificacao.CreateDate.Day < 10 ? "0" + (notificacao.CreateDate.Day).ToString() : (notificacao.CreateDate.Day).ToString();
                                    string mes = notificacao.CreateDate.Month < 10 ? "0" + (notificacao.CreateDate.Month).ToString() : (notificacao.CreateDate.Month).ToString();
                                    string ano = (notificacao.CreateDate.Year).ToString();
                                    string hora = notificacao.CreateDate.Hour < 10 ? "0" + (notificacao.CreateDate.Hour).ToString() : (notificacao.CreateDate.Hour).ToString();
                                    string minuto = notificacao.CreateDate.Minute < 10 ? "0" + (notificacao.CreateDate.Minute).ToString() : (notificacao.CreateDate.Minute).ToString();
                                    // data comes out as dd.MM.yyyy and hora as HH:mm on the 0–23
                                    // hour scale, both taken from the notification's CreateDate.
                                    Notificacao nO = new Notificacao
                                    {
                                        id = notificacao.Id,
                                        isLida = NotificacaoLida(notificacao.Id, cMember.Id),
                                        titulo = notificacao.Name,
                                        descricao = notificacao.Value<string>("descricao"),
                                        data = string.Format("{0}.{1}.{2}", dia, mes, ano),
                                        hora = string.Format("{0}:{1}", hora, minuto)
                                    };

                                    List.Add(nO);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when at least one tblNotificacoesLidas row pairs this notification with
        /// this member, so extra duplicate rows change nothing; each call opens and disposes its
        /// own context.
        /// </summary>
        bool NotificacaoLida(int nId, int memberId)
        {
            bool retorno = false;

            using (var ent = new BelvaRio.AdcEntities())
            {
                retorno = ent.tblNotificacoesLidas.Where(x => x.notificacaoId == nId && x.memberId == memberId).Count() > 0;
            }

            return retorno;
        }

    }
    public class Notificacao
    {

        public int id { get; set; }
        public string titulo { get; set; }
        public string descricao { get; set; }
        public string data { get; set; }
        public string hora { get; set; }
        public bool isLida { get; set; }

        /// <summary>
        /// Every field starts as an empty string or false instead of null.
        /// </summary>
        public Notificacao()
        {
            this.id = 0;
            this.titulo = "";
            this.descricao = "";
            this.data = "";
            this.hora = "";
            this.isLida = false;
        }


    }

    /// <summary>
    /// Each value is copied from a single fixed content node at construction, read by the property
    /// aliases below.
    /// </summary>
    public class OutrosContactos
    {
        public string telefone_1 { get; set; }
        public string telefone_2 { get; set; }
        public string telefone_3 { get; set; }
        public string email_1 { get; set; }
        public string email_2 { get; set; }
        public string email_3 { get; set; }
        public string website { get; set; }
        public string facebook { get; set; }
        public string instagram { get; set; }

        public OutrosContactos()
        {
            IPublishedContent configs = GetNodeByIdIPublishedContent(1152);
            telefone_1 = configs.Value<string>("telefone1");
            telefone_2 = configs.Value<string>("telefone2");
            telefone_3 = configs.Value<string>("telefone3");
            email_1 = configs.Value<string>("email1");
            email_2 = configs.Value<string>("email2");
            email_3 = configs.Value<string>("email3");
            website = configs.Value<string>("website");
            facebook = configs.Value<string>("facebook");
            instagram = configs.Value<string>("instagram");
        }
    }

    /// <summary>
    /// The mobile app's API. Actions named Get... answer GET, the others POST; {id} is the device id.
    /// </summary>
    public class BaseAPIController : UmbracoApiController
    {
        /// <summary>The password comes encrypted with AuxFunctions.Encrypt; a valid login stores the device id.</summary>
        public IHttpActionResult Login(LoginItem item)
        {
            if (!UsersRepository.MobileUserValidate(item.UserName, item.Password, item.DeviceID))
                return Unauthorized();
            return Ok(new Utilizador().UtilizadorNew(item.DeviceID, item.UserName));
        }

        public Utilizador GetPerfil(string id = null, string username = null) => new Utilizador().UtilizadorNew(id, username);

        public void Logout(LogoutItem item) => new Utilizador().Logout(item.UserName);

        public List<Notificacao> GetNotificacoes(string id) => new Notificacoes(id).List;

        public void NotificacaoLida(NotificacaoControlo n)
        {
            using (var ctx = new AdcEntities())
            {
                ctx.tblNotificacoesLidas.Add(new tblNotificacoesLidas { notificacaoId = n.notificacaoId, memberId = n.memberId, createdDate = DateTime.Now });
                ctx.SaveChanges();
            }
        }

        public OutrosContactos GetContactos() => new OutrosContactos();

        public List<Noticia> GetNoticias() => new Noticias().List;

        public List<Chat> GetChats(string id) => new Chats(id, null).List;

        /// <summary>The guardian's message to the physio named fisioterapeuta_nome; answers the device's chats.</summary>
        public List<Chat> ChatMensagem(Chat_Mensagem_Post m)
        {
            int fisio_id = GetChildrenByParentId(1279).First(x => x.Name == m.fisioterapeuta_nome).Id;
            using (var ctx = new AdcEntities())
            {
                tblChats chat = ctx.tblChats.FirstOrDefault(x => x.enc_educacao_id == m.memberId && x.fisio_id == fisio_id)
                    ?? ctx.tblChats.Add(new tblChats { date_created = DateTime.Now, enc_educacao_id = m.memberId, fisio_id = fisio_id });
                ctx.tblChatsMensagens.Add(new tblChatsMensagens { tblChats = chat, date_created = DateTime.Now, enc_educacao_from_member_id = m.memberId, fisio_to_id = fisio_id, mensagem = m.mensagem });
                ctx.SaveChanges();
            }
            return new Chats(m.dispositivoId, null).List;
        }
    }
}
