/*
 * Plain data holder with two integer ids, NomeCompleto, Email and NumeroDeAluno, all settable with
 * no checks.
 */
namespace Project.Repositories.MobileApp
{
    public class UtilizadorModel
    {
        public int Id { get; set; } //idRelacional
        public int UmbracoMemberId { get; set; } //idRelacional
        public string NomeCompleto { get; set; }
        public string Email { get; set; }
        public string NumeroDeAluno { get; set; }
    }
}
