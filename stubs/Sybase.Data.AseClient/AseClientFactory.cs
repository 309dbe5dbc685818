// Stand-in for Sybase.Data.AseClient (the Sybase ASE ADO.NET provider), which no package registry
// serves here. No ASE server runs on these machines either, so the factory hands out PostgreSQL's
// connections and data adapters (Npgsql), and DatabaseHelper's calls run against a real database.
using System.Data.Common;
using Npgsql;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Provider factory that DatabaseHelper takes when the connection string's providerName is
    /// Sybase.Data.AseClient.
    /// </summary>
    public sealed class AseClientFactory : DbProviderFactory
    {
        /// <summary>
        /// The one factory instance.
        /// </summary>
        public static readonly AseClientFactory Instance = new AseClientFactory();

        private AseClientFactory()
        {
        }

        /// <summary>
        /// Creates an unopened connection.
        /// </summary>
        public override DbConnection CreateConnection()
        {
            return new NpgsqlConnection();
        }

        /// <summary>
        /// Creates a data adapter for the connection's commands.
        /// </summary>
        public override DbDataAdapter CreateDataAdapter()
        {
            return new NpgsqlDataAdapter();
        }
    }
}
