/*
 * A child (utente) as the app shows it in the guardian's profile, with the three sections of its
 * clinical record; filled by Utilizador.BebesGet.
 */
using System.Collections.Generic;

namespace BaseProject.Controllers
{
    /// <summary>
    /// A guardian's child as the app receives it. Nothing in this class ties a section object to
    /// its mostrar_seccao flag, so whoever fills it sets both, and a section can be present while
    /// its flag is false.
    /// </summary>
    public class Bebe
    {
        public int id { get; set; }
        public string nome { get; set; }
        /// <summary>
        /// Held as text, so its format is whatever the filling code wrote; no date parsing or
        /// checking happens here.
        /// </summary>
        public string data_de_nascimento { get; set; }
        public string foto_url { get; set; }
        /// <summary>
        /// Consulta is declared elsewhere. Like every list and section here, it stays null unless
        /// the filler assigns it.
        /// </summary>
        public List<Consulta> consultas { get; set; }
        public Consulta_Gravidez gravidez { get; set; }
        public Consulta_Outros_Dados outros_dados { get; set; }
        public Consulta_Avaliacao_Estrutural avaliacao_estrutural { get; set; }
        public bool mostrar_seccao_av_estrutural { get; set; }
        public bool mostrar_seccao_gravidez { get; set; }
        public bool mostrar_seccao_outros_dados { get; set; }
    }

    /// <summary>
    /// Every answer in this section is a string, including the yes/no field and the number of
    /// weeks, so no boolean or numeric check applies at this level.
    /// </summary>
    public class Consulta_Gravidez
    {
        public string como_decorreu_o_parto { get; set; }
        public string complicacoes_no_parto { get; set; }
        /// <summary>
        /// A text field separate from the description above; nothing here keeps the two consistent.
        /// </summary>
        public string complicacoes_no_parto_sim_nao { get; set; }
        public string problemas { get; set; }
        public string semanas { get; set; }
    }

    /// <summary>
    /// Measurements and indices such as the cranial index, Apgar score and head circumference are
    /// stored as free text, not numbers.
    /// </summary>
    public class Consulta_Outros_Dados
    {
        public string avaliacao_auditiva { get; set; }
        public string diagnostico { get; set; }
        public string diagnostico_medico { get; set; }
        public string idade_no_primeiro_dia_de_fisio { get; set; }
        public string indice_assimetria_aboboda_craniana { get; set; }
        public string indice_craniano { get; set; }
        public string indice_de_apgar { get; set; }
        public string perimetro_cefalico { get; set; }
        public string se_prematura_idade { get; set; }
    }

    /// <summary>
    /// The structural assessment, with one free-text field per body region plus reflexes and
    /// development.
    /// </summary>
    public class Consulta_Avaliacao_Estrutural
    {
        public string avaliacao_de_reflexos { get; set; }
        public string avaliacao_do_desenvolvimento { get; set; }
        public string bacia { get; set; }
        public string cervical { get; set; }
        public string coxa { get; set; }
        public string cranio_fontanelas { get; set; }
        public string cranio_suturas { get; set; }
        public string diafragma { get; set; }
        public string dorsal { get; set; }
        public string lombar { get; set; }
        public string pe { get; set; }
        public string perna { get; set; }
    }
}
