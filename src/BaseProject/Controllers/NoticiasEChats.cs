/*
 * Builds the read models the app shows for news and chats. Noticias maps the CMS nodes under 1090
 * to display items with preformatted date and time. Chats gathers one side's conversations from
 * the AdcEntities tables tblChats and tblChatsMensagens. It takes names from the member repository
 * and CMS nodes, photos from a Fisioterapeutas list, and adds a summary of each chat's newest
 * message. Failures are not thrown to the caller but written as an errorLog node under 1134. The
 * Post classes carry the fields of a message sent by a guardian or by a physiotherapist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using IPublishedContent = Umbraco.Core.Models.PublishedContent.IPublishedContent;
using Umbraco.Web;
using Umbraco.Web.WebApi;
using Project.Repositories.UmbracoRep;
using System.Web.Http.Cors;
using Callevel.dal.Repositories.members;
using Umbraco.Core.Models;
using Umbraco.Core.Models.PublishedContent;
using Umbraco.Core.Services;
using BelvaRio;
using Project.Repositories.auxCode;
using System.Net.Http.Formatting;

namespace BaseProject.Controllers
{
    public class Noticias
    {
        public List<Noticia> List { get; set; }
        public Noticias()
        {
            // Children of 1090 are sorted newest first by their "data" property, where a missing
            // value reads as DateTime.MinValue and sorts last. The shown date and time come from
            // "dataHora" instead, each part padded by hand to two digits: day 5, month 3, hour 9,
            // minute 7 give "05.03.<year>" and "09:07". The image URL is empty when no "imagem" is
            // picked.
            this.List = UmbracoRepository.GetChildrenByParentId(1090)
                                         .OrderByDescending(x => x.Value<DateTime>("data"))
                                         .ToList()
                                         .Select(p1 => new Noticia
                                         {
                                             titulo = p1.Name,
                                             sumario = p1.Value<string>("sumario"),
                                             linkDoArtigo = p1.Value<string>("linkDoArtigo"),
                                             imageUrl = (!p1.HasValue("imagem")) ? "" : "https://news-portal.example" + p1.Value<IPublishedContent>("imagem").Url(),
                                             data = $"{(p1.Value<DateTime>("dataHora").Day >= 10 ? p1.Value<DateTime>("dataHora").Day.ToString() : "0" + p1.Value<DateTime>("dataHora").Day.ToString())}.{(p1.Value<DateTime>("dataHora").Month >= 10 ? p1.Value<DateTime>("dataHora").Month.ToString() : "0" + p1.Value<DateTime>("dataHora").Month.ToString())}.{p1.Value<DateTime>("dataHora").Year.ToString()}",
                                             hora = $"{(p1.Value<DateTime>("dataHora").Hour >= 10 ? p1.Value<DateTime>("dataHora").Hour.ToString() : "0" + p1.Value<DateTime>("dataHora").Hour.ToString())}:{(p1.Value<DateTime>("dataHora").Minute >= 10 ? p1.Value<DateTime>("dataHora").Minute.ToString() : "0" + p1.Value<DateTime>("dataHora").Minute.ToString())}"
                                         }).ToList();
        }
    }
    /// <summary>
    /// data is day.month.year joined by dots and hora is hour:minute, both already formatted for
    /// display rather than kept as DateTime.
    /// </summary>
    public class Noticia
    {
        public string titulo { get; set; }
        public string data { get; set; }
        public string hora { get; set; }
        public string imageUrl { get; set; }
        public string sumario { get; set; }
        public string linkDoArtigo { get; set; }
    }
    /// <summary>
    /// The chats of one side of the conversation: a guardian found by device id, or a
    /// physiotherapist given by CMS node id.
    /// </summary>
    public class Chats
    {
        public List<Chat> List { get; set; }
        public string DispositivoId { get; set; }
        public int? Fisio_Id { get; set; }

        /// <summary>
        /// If both arguments are empty, List stays null and nothing is queried. If both are given,
        /// the device id wins and the physiotherapist id is ignored.
        /// </summary>
        public Chats(string _DispositivoId, int? _Fisio_Id)
        {
            DispositivoId = _DispositivoId;
            Fisio_Id = _Fisio_Id;
            // STEP records how far the build got. It only appears in the error log written by the
            // catch block, to show which stage threw.
            string STEP = "0";
            string foto_fisio_url = "";
            string ENCARREGADO_DE_EDUCACAO = string.Empty;
            string FISIOTERAPEUTA_NOME = string.Empty;
            List<Chat_Mensagens> mensagens = new List<Chat_Mensagens>();
            int CHAT_ID = 0;
            if (string.IsNullOrEmpty(_DispositivoId) == false ||
                _Fisio_Id.HasValue == true)
            {
                try
                {
                    MembersRepository repoMembers = new MembersRepository();
                    List<BelvaRio.tblChats> chats = new List<BelvaRio.tblChats>();
                    // List is set empty before any query, so after an exception the caller gets
                    // the chats added so far, unsorted.
                    this.List = new List<Chat>();
                    // Loaded once per call, so each chat's photo is found in memory rather than by
                    // another CMS query.
                    Fisioterapeutas fisioterapeutas = new Fisioterapeutas();
                    List<BelvaRio.tblChatsMensagens> tblChatsMensagens = new List<BelvaRio.tblChatsMensagens>();
                    using (AdcEntities ctx = new AdcEntities())
                    {
                        STEP = "1";
                        if (string.IsNullOrEmpty(DispositivoId) == false)
                        {
                            // The guardian is the member whose "deviceId" property equals the
                            // device id. Chats are matched on that member's id, and an id not
                            // above zero leaves chats empty.
                            IMember member = repoMembers.GetByProperty("deviceId", DispositivoId);
                            if (member.Id > 0)
                                chats = ctx.tblChats.Where(x => x.enc_educacao_id == member.Id).ToList();
                        }
                        else if (Fisio_Id.HasValue == true)
                            chats = ctx.tblChats.Where(x => x.fisio_id == Fisio_Id).ToList();

                        STEP = "2";
                        if (chats.Count > 0)
                        {
                            STEP = "3";
                            foreach (BelvaRio.tblChats chat in chats)
                            {
                                STEP = "4";
                                // Rebuilt for each chat, so the newest-message summary below only
                                // ever sees this chat's messages.
                                mensagens = new List<Chat_Mensagens>();
                                CHAT_ID = chat.id;
                                // Both names are looked up once per chat and reused for every
                                // message. The guardian comes from the member repository by
                                // enc_educacao_id; the physiotherapist is the name of the CMS node
                                // with id fisio_id. A null in either id makes .Value throw, which
                                // ends the whole build in the catch block.
                                ENCARREGADO_DE_EDUCACAO = repoMembers.GetById(chat.enc_educacao_id.Value).Name;
                                FISIOTERAPEUTA_NOME = UmbracoRepository.GetNodeByIdIPublishedContent(chat.fisio_id.Value).Name;
                                Chat cht = new Chat
                                {
                                    id = chat.id,
                                    encarregado_de_educacao = ENCARREGADO_DE_EDUCACAO,
                                    fisio = FISIOTERAPEUTA_NOME,
                                    mensagens = new List<Chat_Mensagens>(),
                                    fisio_foto_url = fisioterapeutas.List.Where(x => x.id == chat.fisio_id.Value).FirstOrDefault() == null ? "" : fisioterapeutas.List.First(x => x.id == chat.fisio_id.Value).foto_url
                                };
                                STEP = "5";
                                // Messages are read per chat with a separate query and kept in the
                                // order the database returns them; they are not sorted for
                                // display.
                                tblChatsMensagens = ctx.tblChatsMensagens.Where(x => x.chatId == CHAT_ID).ToList();
                                if (tblChatsMensagens.Count > 0)
                                {
                                    foreach (BelvaRio.tblChatsMensagens tblChatMensagem in tblChatsMensagens)
                                    {
                                        // Formatted by hand: day 4, month 11, 8:05 give
                                        // "04/11/<year>" and "08:05", which are joined with a
                                        // space into data_str.
                                        DateTime dtCreated = tblChatMensagem.date_created.Value;
                                        string dia = (dtCreated.Day < 10 ? "0" + dtCreated.Day.ToString() : dtCreated.Day.ToString()),
                                               mes = (dtCreated.Month < 10 ? "0" + dtCreated.Month.ToString() : dtCreated.Month.ToString()),
                                               ano = dtCreated.Year.ToString(),
                                               data = dia + "/" + mes + "/" + ano,
                                               hora = string.Format("{0}:{1}",
                                                     (dtCreated.Hour < 10 ? "0" + dtCreated.Hour.ToString() : dtCreated.Hour.ToString()),
                                                     dtCreated.Minute < 10 ? "0" + dtCreated.Minute.ToString() : dtCreated.Minute.ToString());
                                        // The sender is decided by which id column is filled. A
                                        // guardian id makes the guardian the sender and the
                                        // physiotherapist the receiver; a physiotherapist id
                                        // reverses them. If both are set, the guardian side wins,
                                        // and a message with neither is left out.
                                        if (tblChatMensagem.enc_educacao_from_member_id.HasValue)
                                            mensagens.Add
                                            (
                                                   new Chat_Mensagens()
                                                   {
                                                       data = dtCreated,
                                                       from_nome = ENCARREGADO_DE_EDUCACAO,
                                                       id = tblChatMensagem.id,
                                                       to_nome = FISIOTERAPEUTA_NOME,
                                                       data_str = string.Format("{0} {1}", data, hora),
                                                       texto = tblChatMensagem.mensagem
                                                   }
                                            );
                                        else if (tblChatMensagem.fisio_from_id.HasValue)
                                            mensagens.Add
                                            (
                                                   new Chat_Mensagens()
                                                   {
                                                       data = dtCreated,
                                                       from_nome = FISIOTERAPEUTA_NOME,
                                                       id = tblChatMensagem.id,
                                                       to_nome = ENCARREGADO_DE_EDUCACAO,
                                                       data_str = string.Format("{0} {1}", data, hora),
                                                       texto = tblChatMensagem.mensagem
                                                   }
                                            );
                                    }
                                    // Assigned only when the chat had rows; otherwise cht keeps
                                    // the empty list from its initializer.
                                    cht.mensagens = mensagens;
                                    STEP = "6";
                                }
                                if (mensagens.Count > 0)
                                {
                                    STEP = "7";
                                    // The newest message is chosen by its DateTime in data, not by
                                    // the order of the rows.
                                    Chat_Mensagens msgTemp = mensagens.OrderByDescending(x => x.data).FirstOrDefault();
                                    if (msgTemp != null)
                                    {
                                        STEP = "8";
                                        // When the newest message has empty text, all three
                                        // ultima_mensagem fields stay null, even if older messages
                                        // have text.
                                        if (string.IsNullOrEmpty(msgTemp.texto) == false)
                                        {
                                            STEP = "9";
                                            // Texts over 100 characters are cut to the first 98
                                            // plus "...", giving 101 characters. Texts of 100 or
                                            // fewer are kept whole.
                                            cht.ultima_mensagem_texto = msgTemp.texto.Length > 100 ? msgTemp.texto.Substring(0, 98) + "..." : msgTemp.texto;
                                            // Date and time are read back from data_str by
                                            // splitting on its single space: index 0 is dd/MM/yyyy
                                            // and index 1 is HH:mm.
                                            cht.ultima_mensagem_data = string.IsNullOrEmpty(msgTemp.data_str.Split(' ')[0]) ? "" : msgTemp.data_str.Split(' ')[0];
                                            cht.ultima_mensagem_hora = string.IsNullOrEmpty(msgTemp.data_str.Split(' ')[1]) ? "" : msgTemp.data_str.Split(' ')[1];
                                        }
                                    }
                                }
                                this.List.Add(cht);
                            }
                        }
                    }
                    // The chats are ordered by physiotherapist name for display; the order inside
                    // each chat is unchanged.
                    if (this.List.Count > 0)
                        this.List = this.List.OrderBy(x => x.fisio).ToList();
                } catch (Exception ex)
                {
                    // Any exception is logged, not rethrown. A new errorLog node under 1134, named
                    // with a generated reference, holds the exception text, the names reached and
                    // STEP, and is then saved and published.
                    IContent erroLog = UmbracoRepository.CreateContentParentNode(1134, "errorLog", "Constructor Chats() - " + AuxFunctions.GenerateReferencia());
                    erroLog = UmbracoRepository.SetContentChildrenNode(erroLog, "erro", ex.ToString() + " - foto_fisio_url: " + foto_fisio_url +
                                                                                                        " ENCARREGADO_DE_EDUCACAO: " + ENCARREGADO_DE_EDUCACAO +
                                                                                                        " FISIOTERAPEUTA_NOME: " + FISIOTERAPEUTA_NOME +
                                                                                                        " step: " + STEP);
                    UmbracoRepository.SaveAndPublishContentNode(erroLog);
                }
            }
        }
    }



    /// <summary>
    /// One conversation with its messages and a summary of the newest one. The constructor starts
    /// mensagens empty, so a Chat made without an initializer never has it null.
    /// </summary>
    public class Chat
    {
        public int id { get; set; }
        public string fisio { get; set; }
        public string encarregado_de_educacao { get; set; }
        public List<Chat_Mensagens> mensagens { get; set; }
        public string fisio_foto_url { get; set; }
        public string ultima_mensagem_data { get; set; }
        public string ultima_mensagem_hora { get; set; }
        public string ultima_mensagem_texto { get; set; }
        public string fisio_backoffice { get; set; }
        public Chat()
        {
            this.mensagens = new List<Chat_Mensagens>();
        }
    }

    /// <summary>
    /// data keeps the DateTime used for sorting; data_str is the display text in the form
    /// dd/MM/yyyy HH:mm.
    /// </summary>
    public class Chat_Mensagens
    {
        public int id { get; set; }
        public string titulo { get; set; }
        public DateTime data { get; set; }
        public string data_str { get; set; }
        public string texto { get; set; }
        public string from_nome { get; set; }
        public string to_nome { get; set; }
        public string from_nome_foto { get; set; }
    }

    /// <summary>
    /// A message posted from the app by a guardian. The physiotherapist is named by name here, not
    /// by id.
    /// </summary>
    public class Chat_Mensagem_Post
    {
        public int memberId { get; set; }
        public string dispositivoId { get; set; }
        public string fisioterapeuta_nome { get; set; }
        public string mensagem { get; set; }
    }

    /// <summary>
    /// A message posted by a physiotherapist to a guardian, who is identified by member id.
    /// </summary>
    public class Chat_Mensagem_Post_By_Fisio
    {
        public int encarregado_de_educacao_id { get; set; }

        public int fisio_id { get; set; }
        public string fisio_nome { get; set; }
        public string mensagem { get; set; }
    }
}
