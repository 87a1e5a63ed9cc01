// Small replacement for Microsoft's Enterprise Library Data Access Application Block, which NuGet
// does not serve: only the members that TORSADEX calls, handing on to System.Data.SqlClient.
// The calling program's config names its default database, as Enterprise Library's does:
//   <configSections>
//     <section name="dataConfiguration" type="Microsoft.Practices.EnterpriseLibrary.Data.Configuration.DatabaseSettings, Microsoft.Practices.EnterpriseLibrary.Data" />
//   </configSections>
//   <dataConfiguration defaultDatabase="NAME OF A CONNECTION STRING" />
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        /// <summary>The database of the connection string that dataConfiguration's defaultDatabase names.</summary>
        public static Database CreateDatabase()
        {
            DatabaseSettings settings = ConfigurationManager.GetSection("dataConfiguration") as DatabaseSettings;
            if (settings == null || string.IsNullOrEmpty(settings.DefaultDatabase))
                throw new ConfigurationErrorsException("The config has no dataConfiguration section with a defaultDatabase.");
            ConnectionStringSettings connection = ConfigurationManager.ConnectionStrings[settings.DefaultDatabase];
            if (connection == null)
                throw new ConfigurationErrorsException("The config has no connection string named " + settings.DefaultDatabase + ".");
            return new Database(connection.ConnectionString);
        }
    }

    /// <summary>A SQL Server database; each call opens and closes its own connection.</summary>
    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            return new SqlCommand(query);
        }

        public string BuildParameterName(string name)
        {
            return name.StartsWith("@") ? name : "@" + name;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = BuildParameterName(name);
            parameter.DbType = dbType;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        public DataSet ExecuteDataSet(DbCommand command)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                command.Connection = connection;
                DataSet result = new DataSet();
                new SqlDataAdapter((SqlCommand)command).Fill(result);
                return result;
            }
        }

        public DataSet ExecuteDataSet(CommandType commandType, string commandText)
        {
            DbCommand command = GetSqlStringCommand(commandText);
            command.CommandType = commandType;
            return ExecuteDataSet(command);
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                command.Connection = connection;
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Configuration
{
    /// <summary>The dataConfiguration section.</summary>
    public class DatabaseSettings : ConfigurationSection
    {
        [ConfigurationProperty("defaultDatabase")]
        public string DefaultDatabase
        {
            get { return (string)this["defaultDatabase"]; }
        }
    }
}
