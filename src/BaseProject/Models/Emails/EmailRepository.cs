/*
 * Mail to the guardians, sent through the SMTP server and from the sender that the site's
 * <system.net><mailSettings> name.
 */
using System.Net.Mail;
using System.Text;

namespace BaseProject.Models.Emails
{
    public class EmailRepository
    {
        public void Nova_Notificacao(string nome, string email, string titulo)
        {
            Enviar(email, "Nova notificação: " + titulo,
                $"Olá {nome},\n\nTem uma nova notificação na aplicação da clínica: {titulo}.");
        }

        /// <summary>
        /// The password is placed in the body as given, so the caller passes the text the guardian
        /// will type, not a stored hash.
        /// </summary>
        public void Novo_Registo(string nome, string password, string email)
        {
            Enviar(email, "Registo na clínica",
                $"Olá {nome},\n\nFoi registado(a) como encarregado(a) de educação. Entre na aplicação com o e-mail {email} e a palavra-passe {password}.");
        }

        /// <summary>
        /// Both notices go through here. Send is synchronous, so the caller waits and receives any
        /// SMTP error, and both the message and the client are disposed afterwards.
        /// </summary>
        void Enviar(string email, string assunto, string texto)
        {
            using (var mensagem = new MailMessage { Subject = assunto, Body = texto, SubjectEncoding = Encoding.UTF8, BodyEncoding = Encoding.UTF8 })
            using (var smtp = new SmtpClient())
            {
                // To.Add throws on an empty or malformed address, before anything is sent.
                mensagem.To.Add(email);
                smtp.Send(mensagem);
            }
        }
    }
}
