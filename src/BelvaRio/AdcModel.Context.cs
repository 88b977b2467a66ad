/*
 * Entity Framework context for the database named by the AdcEntities connection string, with one
 * DbSet per table.
 */
namespace BelvaRio {
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class AdcEntities : DbContext
    {
        public AdcEntities()
            : base("name=AdcEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The model comes from database-first mapping metadata referenced by the connection
            // string, and this exception refuses any attempt to build it through Code First.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<tblUsersFoto> tblUsersFoto { get; set; }
        public virtual DbSet<tblNotificacoesLidas> tblNotificacoesLidas { get; set; }
        public virtual DbSet<tblChats> tblChats { get; set; }
        public virtual DbSet<tblChatsMensagens> tblChatsMensagens { get; set; }
        public virtual DbSet<tblNotificacoesControl> tblNotificacoesControl { get; set; }
        public virtual DbSet<tblMensagensControlo> tblMensagensControlo { get; set; }
    }
}
