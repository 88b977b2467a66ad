/*
 * Serves the endpoints behind a fisio back office on an Umbraco site: chat messages between a
 * fisio and an encarregado de educação member; creation of consulta, notificacao, documento and
 * utente nodes; and utente and consulta listings rendered as partial views. The node-creating
 * actions build an Umbraco content node through UmbracoRepository, set its properties one by one
 * and only then save and publish it. Chats instead live in SQL tables reached through AdcEntities.
 * Links between nodes are mostly stored as GUID UDI strings, with several joined by commas.
 * NovaConsulta, NovaNotificacao, NovoDocumento and NovoUtente answer with plain text that is empty
 * on success, and all but NovaConsulta also log failures as errorLog nodes.
 */
using BaseProject.Controllers;
using BaseProject.Models.Emails;
using BaseProject.Models.Utilities;
using Callevel.dal.Repositories.members;
using Project.Repositories.auxCode;
using Project.Repositories.UmbracoRep;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Umbraco.Core.Models;
using Umbraco.Core.Models.PublishedContent;
using Umbraco.Web;
using Umbraco.Web.Mvc;

namespace BelvaRio.Controllers
{
    /// <summary>
    /// Holds no fields, so nothing is shared between actions; each action creates the repositories
    /// and contexts it needs.
    /// </summary>
    public class HelpersController : SurfaceController
    {
        
        /// <summary>
        /// Constructs a DataModel for one fixed member id and discards the instance. It answers
        /// "Ok", or the exception text if the constructor throws.
        /// </summary>
        [HttpGet()]
        public ActionResult GetData()
        {
            try
            {
                string tmp_member_id = "61c79639-3c1e-4151-947d-9dc8d2263f29";
                new DataModel(tmp_member_id);
                return Content("Ok");
                
            }
            catch (Exception ex)
            {
                return Content(ex.ToString());
            }
            
        }
        /// <summary>
        /// Records a message from a fisio to a guardian member, creating their chat first if
        /// needed, then re-renders the _Chat partial for that pair.
        /// </summary>
        [HttpPost()]
        public ActionResult NovaMensagem(Chat_Mensagem_Post_By_Fisio f)
        {
            MembersRepository objMembersRep = new MembersRepository();
            IMember enc_educacao_member = null;
            int chat_id = 0;
            try
            {
                // The posted guardian id is resolved to a member first, because the chat row is
                // keyed on the member's Id together with fisio_id.
                enc_educacao_member = objMembersRep.GetById(f.encarregado_de_educacao_id);

                using (AdcEntities Ctx = new AdcEntities())
                {
                    // Only one chat per guardian/fisio pair is used; if several rows match,
                    // FirstOrDefault takes the first.
                    tblChats Chat = Ctx.tblChats.Where(x => x.enc_educacao_id == enc_educacao_member.Id && x.fisio_id == f.fisio_id).FirstOrDefault();
                    if (Chat == null)
                    {
                        tblChats Novo_Chat = Ctx.tblChats.Add(new tblChats
                        {
                            date_created = DateTime.Now,
                            enc_educacao_id = enc_educacao_member.Id,
                            fisio_id = f.fisio_id
                        });
                        // Saving here makes the database assign the new chat's id, which the
                        // message row needs as chatId. Without this save, Novo_Chat.id would still
                        // be zero and the check below would skip the message.
                        Ctx.SaveChanges();
                        chat_id = Novo_Chat.id;
                    }
                    else
                    {
                        chat_id = Chat.id;
                    }
                    if (chat_id > 0)
                    {
                        Ctx.tblChatsMensagens.Add(new tblChatsMensagens
                        {
                            chatId = chat_id,
                            date_created = DateTime.Now,
                            fisio_from_id = f.fisio_id,
                            enc_educacao_to_member_id = f.encarregado_de_educacao_id,
                            mensagem = f.mensagem
                        });
                    }
                    // When the chat already existed, this single save is the only write.
                    Ctx.SaveChanges();
                }
                
            }
            catch (Exception ex) { return Content(ex.ToString()); };
            // The fisio's chats are loaded through Chats and the one for this guardian is picked
            // by member name. With an empty list, the blank Chat carrying only fisio_nome is
            // rendered. Otherwise c is replaced by the match, which is null when no name matches.
            Chats tmp_chat = new Chats(String.Empty, f.fisio_id);
            Chat c = new Chat();
            c.fisio_backoffice = f.fisio_nome;
            if(tmp_chat.List.Count > 0)
            {
             c = tmp_chat.List.Where(x => x.encarregado_de_educacao == enc_educacao_member.Name).FirstOrDefault();
            }
            return PartialView("_Chat", c);
        }
        /// <summary>
        /// Creates a consulta node under the posted fisioterapeuta_id node and publishes it. An
        /// empty body means success; otherwise the exception text is returned.
        /// </summary>
        [HttpPost()]
        public ActionResult NovaConsulta(NovaConsultaPost c)
        {
            string to_serve = "";
            try
            {
                //Gravar nova consulta
                IContent umbracoContent = UmbracoRepository.CreateContentParentNode(c.fisioterapeuta_id, "consulta", c.titulo);
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "titulo", c.titulo);
                // The date is composed as year-month-day hour:minute:00 from the separate posted
                // parts, each inserted as it arrives. Any zero padding must already be in the
                // posted values: for example, mes "3" yields "-3-".
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "data", String.Format("{0}-{1}-{2} {3}:{4}:00", c.data_ano, c.data_mes, c.data_dia, c.data_hora, c.data_minutos));
                // The utente property stores the GUID UDI string of the utente node, converted
                // from its integer id, not the integer id itself.
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "utente", UmbracoRepository.GetNodeById_GuidUdi(c.utente_id).ToString());
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "motivoDaConsulta", c.motivo_da_consulta);
                UmbracoRepository.SaveAndPublishContentNode(umbracoContent);
                
            }
            catch (Exception ex)
            {
                to_serve = ex.ToString();
            }
            return Content(to_serve);
        }
        /// <summary>
        /// Read-only counterpart of the end of NovaMensagem: renders _Chat for a fisio and a
        /// guardian, choosing the chat whose encarregado_de_educacao equals the member's name. With
        /// no chats, the blank Chat holding only fisio_backoffice is shown. With chats but no name
        /// match, the model is null.
        /// </summary>
        public ActionResult ChatGet(int fisio_id, string fisio_nome, int encarregado_de_educacao_id)
        {
            Chat c = new Chat();
            MembersRepository objMembersRep = new MembersRepository();
            IMember enc_educacao_member = null;
            try
            {
                enc_educacao_member = objMembersRep.GetById(encarregado_de_educacao_id);
                Chats tmp_chat = new Chats(String.Empty, fisio_id);
               c.fisio_backoffice = fisio_nome;
                if (tmp_chat.List.Count > 0)
                {
                    c = tmp_chat.List.Where(x => x.encarregado_de_educacao == enc_educacao_member.Name).FirstOrDefault();
                }
            }
            catch (Exception ex) { return Content(ex.ToString()); };
            return PartialView("_Chat", c);
        }
        /// <summary>
        /// Lists the children of node 1113, the parent under which NovoUtente creates utente nodes,
        /// optionally filtered by a case-insensitive substring of the name, and sorts them by name.
        /// The whole list goes to the view; the action itself does no slicing, and items_per_page
        /// only feeds the page count.
        /// </summary>
        public ActionResult Utentes_Get(string text, int items_per_page)
        {
            Utentes_To_View_Table o = new Utentes_To_View_Table
            {
                items_per_page = items_per_page,
                lista = new List<Utente_To_View_Item>(),
                pages_count = 0,
                items_count = 0
            };
            List<Utente_To_View_Item> l = new List<Utente_To_View_Item>();
            try
            {
                if (!String.IsNullOrEmpty(text))
                {
                    l = UmbracoRepository.GetChildrenByParentId(1113).Where(x => x.Name.ToLower().Contains(text.ToLower())).Select(p1 => 
                    new Utente_To_View_Item { 
                        id = p1.Id, 
                        nome = p1.Name,
                        encarregado_de_educacao = p1.Value<IPublishedContent>("encarregadoDeEducacao")?.Name
                    })
                    .OrderBy(x => x.nome).ToList();
                }
                else
                {
                    l = UmbracoRepository.GetChildrenByParentId(1113).Select(p1 =>
                   new Utente_To_View_Item
                   {
                       id = p1.Id,
                       nome = p1.Name,
                       encarregado_de_educacao = p1.Value<IPublishedContent>("encarregadoDeEducacao")?.Name
                   })
                    .OrderBy(x => x.nome).ToList();
                }
                // The page count rounds up: 25 utentes at 10 per page gives 2.5, so 3 pages, and 0
                // utentes gives 0. An items_per_page of 0 makes the quotient infinite or NaN, so
                // Convert.ToInt32 throws and the catch returns the exception text instead of the
                // partial.
                o.pages_count = Convert.ToInt32(Math.Ceiling((double)l.Count / items_per_page));
                o.lista = l;
                o.items_count = l.Count;
            }
            catch(Exception ex) { return Content(ex.ToString()); }
            return PartialView("_Utentes", o);
        }
        /// <summary>
        /// Creates a notificacao node under node 1167 that links the chosen utentes, and e-mails
        /// the title to each utente's guardian member. fd.utentes is expected as ids, each followed
        /// by a comma.
        /// </summary>
        [HttpPost()]
        public ActionResult NovaNotificacao(Nova_Notificacao_Post fd)
        {
            MembersRepository membersRep = new MembersRepository();
            EmailRepository objEmail = new EmailRepository();
            string to_serve = "";
            try
            {
                IContent umbracoContent = UmbracoRepository.CreateContentParentNode(1167, "notificacao",  fd.titulo);
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "descricao", fd.descricao);
                // Strips the trailing comma, so "12,34," becomes "12,34" and "12," becomes "12". A
                // string with no comma makes LastIndexOf return -1, so Remove throws and the error
                // path runs.
                string _utentes = fd.utentes.Remove(fd.utentes.LastIndexOf(','), 1);
                string to_save = "";
                // A comma left after stripping means several utentes; otherwise the single id is
                // converted directly.
                if (_utentes.Contains(','))
                {
                    string[] _arr = _utentes.Split(',');
                    for (int i = 0; i < _arr.Length; i++)
                    {
                        // Each id becomes its GUID UDI followed by a comma, so two ids give
                        // "udiA,udiB," until the final comma is trimmed after the loop.
                        to_save += UmbracoRepository.GetNodeById_GuidUdi(Convert.ToInt32(_arr[i].Trim())) + ",";
                        // The guardian is found by reading the utente's encarregadoDeEducacao
                        // picker and loading that member by id. For a utente with no guardian, the
                        // picker value is null and the .Id dereference throws.
                        IMember enc_educacao_member = membersRep.GetById(UmbracoRepository.GetNodeByIdIPublishedContent(Convert.ToInt32(_arr[i].Trim())).Value<IPublishedContent>("encarregadoDeEducacao").Id);
                        string encarregado_de_educacao = enc_educacao_member.Name;
                        string encarregado_de_educacao_email = enc_educacao_member.Email;
                        // E-mails go out inside the loop, before the node is saved. A failure on a
                        // later utente therefore leaves earlier guardians already e-mailed while
                        // the notificacao node is never published.
                        objEmail.Nova_Notificacao(encarregado_de_educacao, encarregado_de_educacao_email, fd.titulo);
                    }
                    to_save = to_save.Remove(to_save.LastIndexOf(','), 1);
                } else
                {
                    to_save = UmbracoRepository.GetNodeById_GuidUdi(Convert.ToInt32(_utentes)).ToString();
                    IMember enc_educacao_member = membersRep.GetById(UmbracoRepository.GetNodeByIdIPublishedContent(Convert.ToInt32(_utentes)).Value<IPublishedContent>("encarregadoDeEducacao").Id);
                    string encarregado_de_educacao = enc_educacao_member.Name;
                    string encarregado_de_educacao_email = enc_educacao_member.Email;
                    objEmail.Nova_Notificacao(encarregado_de_educacao, encarregado_de_educacao_email, fd.titulo);
                }
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "utentes_notificacao", to_save);
                UmbracoRepository.SaveAndPublishContentNode(umbracoContent);

            }
            catch(Exception ex)
            {
                // Failures become an errorLog node under 1134, named with a prefix and a reference
                // from GenerateReferencia, with the exception text in erro. If this logging itself
                // throws, the exception leaves the action.
                IContent umbracoContent = UmbracoRepository.CreateContentParentNode(1134, "errorLog", "NovaNotificacao: "+AuxFunctions.GenerateReferencia());
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "erro", ex.ToString());
                UmbracoRepository.SaveAndPublishContentNode(umbracoContent);
                to_serve = ex.ToString();
            }
            return Content(to_serve);
        }
       
        /// <summary>
        /// Creates a documento node under node 1094 from a multipart post: the first uploaded file
        /// plus the titulo, sumario, categoria_id and utentes form fields. Request.Files[0] needs
        /// at least one file, and a missing field makes its ToString call throw; both cases end in
        /// the error path.
        /// </summary>
        [HttpPost()]
        public ActionResult NovoDocumento()
        {
            
            string to_serve = "";
            try
            {
                HttpPostedFileBase ficheiro  = Request.Files[0];
                string titulo = Request.Form["titulo"].ToString();
                string sumario = Request.Form["sumario"].ToString();
                string categoria_id = Request.Form["categoria_id"].ToString();
                string utentes = Request.Form["utentes"].ToString();
                IContent umbracoContent = UmbracoRepository.CreateContentParentNode(1094, "documento", titulo);
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "titulo", titulo);
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "sumario", sumario);
                // The category is stored as the GUID UDI of the node whose integer id is posted.
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "categoria", UmbracoRepository.GetNodeById_GuidUdi(Convert.ToInt32(categoria_id)).ToString());
                // Uses the same comma-terminated utentes format as NovaNotificacao and produces
                // the same comma-separated list of GUID UDIs, but sends no e-mails.
                string _utentes = utentes.Remove(utentes.LastIndexOf(','), 1);
                string to_save = "";
                if (_utentes.Contains(','))
                {
                    string[] _arr = _utentes.Split(',');
                    for (int i = 0; i < _arr.Length; i++)
                    {
                        to_save += UmbracoRepository.GetNodeById_GuidUdi(Convert.ToInt32(_arr[i].Trim())) + ",";
                    }
                    to_save = to_save.Remove(to_save.LastIndexOf(','), 1);
                }
                else
                {
                    to_save = UmbracoRepository.GetNodeById_GuidUdi(Convert.ToInt32(_utentes)).ToString();
                    
                }
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "utentes_documento", to_save);
                // The file stream becomes a new media item, and the returned string is stored as
                // ficheiro. The upload happens before publishing, so an upload failure leaves the
                // documento unpublished.
                string ficheiro_url = UmbracoRepository.NewMedia(ficheiro.InputStream);
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "ficheiro", ficheiro_url);
                UmbracoRepository.SaveAndPublishContentNode(umbracoContent);

            }
            catch (Exception ex)
            {
                // Errors are logged as an errorLog node under 1134, exactly as in NovaNotificacao.
                IContent umbracoContent = UmbracoRepository.CreateContentParentNode(1134, "errorLog", "NovaNotificacao: " + AuxFunctions.GenerateReferencia());
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "erro", ex.ToString());
                UmbracoRepository.SaveAndPublishContentNode(umbracoContent);
                to_serve = ex.ToString();
            }
            return Content(to_serve);
        }
        /// <summary>
        /// Registers a utente node under 1113 linked to a guardian member. A positive
        /// encarregado_de_educacao_id links an existing member; 0 or less creates a new member from
        /// the posted name, e-mail and telemovel.
        /// </summary>
        [HttpPost()]
        public ActionResult NovoUtente(NovoUtentePost d)
        {
            string to_serve = "";
            int enc_ed_member_id = 0;
            try
            {
                IMember enc_educacao_member = null;
                RandomNumberGenerator r = RandomNumberGenerator.Create();
                //caso ja tenha sido inserido o membro
                if(d.encarregado_de_educacao_id > 0)
                {
                    enc_ed_member_id = d.encarregado_de_educacao_id;
                    IContent umbracoContent = UmbracoRepository.CreateContentParentNode(1113, "utente", d.utente_nome);
                    umbracoContent.SetValue("dataDeNascimento", d.utente_data_de_nascimento);
                    // The guardian link is stored as the member's integer id in string form, not
                    // as a GUID UDI.
                    umbracoContent.SetValue("encarregadoDeEducacao", enc_ed_member_id.ToString());
                    UmbracoRepository.SaveAndPublishContentNode(umbracoContent);
                }else
                {
                    // The new member's password comes from NumeroAleatorio, so it is always five
                    // digits, from 10000 to 99998.
                    string password = NumeroAleatorio(r, 10000, 99999).ToString();
                    // The e-mail is passed twice, once after the name and once before the
                    // password. If CreateMember returns null, nothing else happens and the
                    // response is empty.
                    enc_educacao_member = UmbracoRepository.CreateMember(d.enc_educacao_nome, d.enc_educacao_email, d.enc_educacao_email, password);
                    if(enc_educacao_member != null)
                    {
                        enc_ed_member_id = enc_educacao_member.Id;
                        UmbracoRepository.MemberSetValue(enc_educacao_member, "telemovel", d.enc_educacao_telemovel);
                        UmbracoRepository.MemberSetValue(enc_educacao_member, "notificacoes", "Todas");
                        // The plain password is used only for the welcome e-mail below; the member
                        // keeps an encrypted copy in passwordEncrypted.
                        UmbracoRepository.MemberSetValue(enc_educacao_member, "passwordEncrypted", AuxFunctions.Encrypt(password));

                        // Unlike the first branch, this uses CreateContentParentNodeAlways, and
                        // its null result is treated as a clash with an existing utente name.
                        IContent umbracoContent = UmbracoRepository.CreateContentParentNodeAlways(1113, "utente", d.utente_nome);
                        if (umbracoContent != null)
                        {
                            umbracoContent.SetValue("dataDeNascimento", d.utente_data_de_nascimento);
                            umbracoContent.SetValue("encarregadoDeEducacao", enc_ed_member_id.ToString());
                            UmbracoRepository.SaveAndPublishContentNode(umbracoContent);

                            EmailRepository objEmail = new EmailRepository();
                            // The welcome e-mail carrying the plain password is sent only after
                            // the utente node is published.
                            objEmail.Novo_Registo(d.enc_educacao_nome, password, d.enc_educacao_email);
                        }
                        else
                        {
                            to_serve = "Já existe um utente com esse nome. Por favor, insira outro.";
                            // The member just created is deleted, so a rejected registration does
                            // not leave behind a guardian member with no utente.
                            UmbracoRepository.DeleteMember(enc_educacao_member.Id);
                        }
                        
                    }
                }
               
            }
            catch (Exception ex)
            {
                // Logged like the other node-creating actions, with a NovoUtente prefix.
                IContent umbracoContent = UmbracoRepository.CreateContentParentNode(1134, "errorLog", "NovoUtente: " + AuxFunctions.GenerateReferencia());
                umbracoContent = UmbracoRepository.SetContentChildrenNode(umbracoContent, "erro", ex.ToString());
                UmbracoRepository.SaveAndPublishContentNode(umbracoContent);
                to_serve = ex.ToString();
            }
            return Content(to_serve);
        }
        /// <summary>
        /// Draws four bytes from the cryptographic generator, reads them as a uint and maps it into
        /// [min, max) with a modulo, so max itself is never returned. With min 10000 and max 99999
        /// the interval is 89999, and a drawn 90000 gives 90000 % 89999 = 1, so the result is
        /// 10001. max must exceed min: equal values make intervalo 0, and the modulo throws
        /// DivideByZeroException.
        /// </summary>
        static int NumeroAleatorio(RandomNumberGenerator r, int min, int max)
        {
            byte[] bytes = new byte[4];
            r.GetBytes(bytes);
            uint intervalo = (uint)(max - min);
            return min + (int)(BitConverter.ToUInt32(bytes, 0) % intervalo);
        }
        /// <summary>
        /// Answers "1" when GetByEmail returns a member with a positive id, otherwise "0",
        /// including when it returns null.
        /// </summary>
        public ActionResult EncarregadoDeEducacaoExiste(string email)
        {
            MembersRepository objMembersRep = new MembersRepository();
            string retorno = "0";
            IMember m = objMembersRep.GetByEmail(email);
            if(m != null && m.Id > 0)
            {
                retorno = "1";
            }
            return Content(retorno);
        }
        

        /// <summary>
        /// Renders every consulta of one utente, across all parent nodes under 1279, in the
        /// _ConsultasByUtente partial.
        /// </summary>
        public ActionResult ConsultasGetByUtente(int id)
        {
            List<Consulta> l = ConsultasByBebeGet(id);
            return PartialView("_ConsultasByUtente", l);
        }
        /// <summary>
        /// Builds a dropdown of the guardian members who have a chat with this fisio: one entry per
        /// tblChats row, with the member id as value and the member's name as text, sorted by name.
        /// Each row's enc_educacao_id is read with .Value, so it must be set. A member lookup runs
        /// per row while the context is open.
        /// </summary>
        public ActionResult EncarregadosDeEducacaoByFisio(int id)
        {
            List<DropdownListItem> l = new List<DropdownListItem>();
            MembersRepository objMembersRep = new MembersRepository();
            using (AdcEntities Ctx = new AdcEntities())
            {
                List<tblChats> o = Ctx.tblChats.Where(x => x.fisio_id == id).ToList();
                if(o.Count > 0)
                {
                    foreach(var a in o)
                    {
                        l.Add(new DropdownListItem { value = a.enc_educacao_id.ToString(), text = objMembersRep.GetById(a.enc_educacao_id.Value).Name });
                    }
                }
            }
            return PartialView("_EncarregadosDeEducacaoByFisio", l.OrderBy(x => x.text).ToList());
        }
        
        /// <summary>
        /// Walks each child of node 1279, then each of that child's children that has a utente
        /// value, keeping those whose utente picker points at node_bebe_id. Lista_Consultas_Utente
        /// is cleared for each parent, so results are grouped by parent and newest first within
        /// each group. Any exception is swallowed, and whatever was gathered so far is returned.
        /// </summary>
        List<Consulta> ConsultasByBebeGet(int node_bebe_id)
        {
            List<Consulta> l = new List<Consulta>();
            List<IPublishedContent> Lista_Consultas_Utente = new List<IPublishedContent>();
            try
            {
                List<IPublishedContent> Lista_Fisioterapeutas = UmbracoRepository.GetChildrenByParentId(1279); //Fisioterapeutas (pais das consultas)
                if (Lista_Fisioterapeutas.Count > 0)
                {
                    foreach (var consultas_pai in Lista_Fisioterapeutas)
                    {
                        Lista_Consultas_Utente.Clear();
                        List<IPublishedContent> Lista_Consultas_Auxiliar = UmbracoRepository.GetChildrenByParentId(consultas_pai.Id).Where(x => x.HasValue("utente")).ToList();
                        if (Lista_Consultas_Auxiliar.Count > 0)
                        {
                            foreach (var d in Lista_Consultas_Auxiliar.OrderByDescending(x => x.Value<DateTime>("data")))
                            {
                                // The picker can still resolve to null after HasValue, so this
                                // check avoids dereferencing an unresolved utente.
                                if (d.Value<IPublishedContent>("utente") != null)
                                {
                                    if (d.Value<IPublishedContent>("utente").Id == node_bebe_id)
                                    {
                                        Lista_Consultas_Utente.Add(d);
                                    }
                                }
                            }
                        }

                        if (Lista_Consultas_Utente.Count > 0)
                        {
                            // terapeuta is the name of the parent node the consulta sits under.
                            List<Consulta> tmp_l = Lista_Consultas_Utente.Select(p1 => new Consulta
                            {
                                titulo = p1.Value<string>("titulo"),
                                data = p1.Value<DateTime>("data"),
                                motivo_da_consulta = p1.Value<string>("motivoDaConsulta"),
                                terapeuta = p1.Parent.Name
                            }).ToList();
                            l.AddRange(tmp_l);
                        }
                            
                        
                    }

                }
            }
            catch (Exception ex) { }
            return l;
        }
        /// <summary>
        /// Performs the same lookup as ConsultasByBebeGet, optionally limited to a date range, and
        /// renders the same partial. The range applies only when both dates are non-empty; if
        /// either is empty, no date filter is used.
        /// </summary>
        public ActionResult ConsultasGetByFilters(int utente_id, string data_inicio, string data_fim)
        {
            List <Consulta> l = new List <Consulta> ();
            try
            {
                List<IPublishedContent> Lista_Fisioterapeutas = UmbracoRepository.GetChildrenByParentId(1279); //Fisioterapeutas (pais das consultas)
                if (Lista_Fisioterapeutas.Count > 0)
                {
                    if (!String.IsNullOrEmpty(data_inicio) && !String.IsNullOrEmpty(data_fim))
                    {
                        // Dates are read as year-month-day split on '-'. Any other layout, or an
                        // invalid day, throws, and because the catch is empty the view gets an
                        // empty list.
                        DateTime dt_start = new DateTime(
                            Convert.ToInt32(data_inicio.Split('-')[0]),
                            Convert.ToInt32(data_inicio.Split('-')[1]),
                            Convert.ToInt32(data_inicio.Split('-')[2])
                        );
                        // The whole end day is included: the filter keeps data <
                        // dt_end.AddDays(1), so a consulta at 18:30 on the end day is kept and one
                        // at 00:00 the next day is not. The start is midnight, so the whole start
                        // day is included too.
                        DateTime dt_end = new DateTime(
                            Convert.ToInt32(data_fim.Split('-')[0]),
                            Convert.ToInt32(data_fim.Split('-')[1]),
                            Convert.ToInt32(data_fim.Split('-')[2])
                        );
                        foreach (var o in Lista_Fisioterapeutas)
                        {
                            // The ?. in the utente match skips consultas with no resolvable utente
                            // instead of throwing. The date filter runs after mapping to Consulta,
                            // so order stays newest first within each parent.
                            List<Consulta> tmp_l = UmbracoRepository.GetChildrenByParentId(o.Id)
                                .Where(x => x.Value<IPublishedContent>("utente")?.Id == utente_id)
                                .OrderByDescending(x => x.Value<DateTime>("data"))
                                .ToList()
                                .Select(p1 => new Consulta
                                {
                                    titulo = p1.Value<string>("titulo"),
                                    data = p1.Value<DateTime>("data"),
                                    motivo_da_consulta = p1.Value<string>("motivoDaConsulta"),
                                    terapeuta = p1.Parent.Name
                                })
                                .Where(x => x.data >= dt_start && x.data < dt_end.AddDays(1)).ToList();
                            l.AddRange(tmp_l);
                        }
                    }
                    else
                    {
                        // Without both dates, every consulta of the utente is returned, grouped by
                        // parent node and newest first within each group.
                        foreach (var o in Lista_Fisioterapeutas)
                        {
                            List<Consulta> tmp_l = UmbracoRepository.GetChildrenByParentId(o.Id)
                                .Where(x => x.Value<IPublishedContent>("utente")?.Id == utente_id)
                                .OrderByDescending(x => x.Value<DateTime>("data"))
                                .ToList()
                                .Select(p1 => new Consulta
                                {
                                    titulo = p1.Value<string>("titulo"),
                                    data = p1.Value<DateTime>("data"),
                                    motivo_da_consulta = p1.Value<string>("motivoDaConsulta"),
                                    terapeuta = p1.Parent.Name
                                }).ToList();
                            l.AddRange(tmp_l);
                        }
                    }
                }
                
            }
            catch (Exception ex) { }
            return PartialView("_ConsultasByUtente", l);
        }
    }
}
