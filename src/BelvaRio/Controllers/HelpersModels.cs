/*
 * Plain data shapes for the back-office forms and tables. They carry the posted fields of a new
 * utente with its guardian, a new notification and a new consultation, the rows and paging of the
 * utente table, and the text/value pairs of a dropdown. None has logic, so values arrive exactly
 * as the client sends them.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Umbraco.Web.Mvc;
using System.Net.Http;
using Umbraco.Core;
using Newtonsoft.Json;

namespace BelvaRio.Controllers
{
    public class NovoUtentePost
    {
        public string utente_nome { get; set; }
        public string utente_data_de_nascimento { get; set; }
        public int encarregado_de_educacao_id { get; set; }

        public string enc_educacao_nome { get; set; }
        public string enc_educacao_email { get; set; }
        public string enc_educacao_telemovel { get; set; }
    }
    public class DropdownListItem
    {
        public string value { get; set; }
        public string text { get; set; }
    }
    public class Utente_To_View_Item
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string encarregado_de_educacao { get; set; }
        public int items_per_page { get; set; }
    }
    public class Nova_Notificacao_Post
    {
        public string titulo { get; set; }
        public string descricao { get; set; }
        /// <summary>
        /// The chosen utentes travel as one string; this class does not define how several are
        /// joined.
        /// </summary>
        public string utentes { get; set; }
    }
    public class Utentes_To_View_Table
    {
        public List<Utente_To_View_Item> lista { get; set; }
        public int page_index { get; set; }
        /// <summary>
        /// The paging numbers are set by whoever fills the table, and nothing here checks that they
        /// agree with each other or with lista.
        /// </summary>
        public int pages_count { get; set; }
        public int items_per_page { get; set; }
        public int items_count { get; set; }
        public bool selecionar_todos { get; set; }
    }
    public class NovaConsultaPost
    {
        public int fisioterapeuta_id { get; set; }
        public int utente_id { get; set; }
        public string titulo { get; set; }
        public string motivo_da_consulta { get; set; }
        /// <summary>
        /// The date and time come as five separate strings, so the receiver has to build the date
        /// itself and check that it is valid.
        /// </summary>
        public string data_ano { get; set; }
        public string data_mes { get; set; }
        public string data_dia { get; set; }
        public string data_hora { get; set; }
        public string data_minutos { get; set; }
    }
}
