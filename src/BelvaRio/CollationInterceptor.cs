/*
 * MariaDB 10.10 and later list collations with NULL ids, which MySql.Data 6.9 reads as numbers and
 * fails on when a connection opens. Named in the AdcEntities connection string
 * (commandinterceptors=BelvaRio.CollationInterceptor,ClinicSite), this answers the driver's
 * SHOW COLLATION with the collations that have an id.
 */
using System.Data;
using MySql.Data.MySqlClient;

namespace BelvaRio
{
    public class CollationInterceptor : BaseCommandInterceptor
    {
        public override bool ExecuteReader(string sql, CommandBehavior behavior, ref MySqlDataReader returnValue)
        {
            if (sql != "SHOW COLLATION") return false;
            returnValue = new MySqlCommand("SHOW COLLATION WHERE Id IS NOT NULL", ActiveConnection).ExecuteReader(behavior);
            return true;
        }
    }
}
