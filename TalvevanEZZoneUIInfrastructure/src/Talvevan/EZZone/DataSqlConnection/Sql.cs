namespace Talvevan.EZZone.DataSqlConnection
{
    using System.Configuration;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// Reads tables from the SQL Server database named by the "DataSqlConnection" connection
    /// string of the application configuration. WatbusText.sql beside this file creates and
    /// fills the translation table.
    /// </summary>
    public class Sql
    {
        /// <summary>
        /// The name of the connection string in the configuration.
        /// </summary>
        private const string CONNECTIONSTRINGNAME = "DataSqlConnection";

        /// <summary>
        /// Initializes a new instance of the <see cref="Sql"/> class with the configured
        /// connection string; it is null when the configuration has none.
        /// </summary>
        public Sql()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[CONNECTIONSTRINGNAME];
            this.ConnString = settings == null ? null : settings.ConnectionString;
        }

        /// <summary>
        /// Gets the connection string.
        /// </summary>
        public string ConnString { get; private set; }

        /// <summary>
        /// Reads every row of the named table.
        /// </summary>
        /// <param name="tableName">The table name. It is quoted as an identifier (brackets, with a
        /// closing bracket doubled), so it cannot end the statement.</param>
        /// <returns>A data set whose first table holds the rows, columns in the table's order.</returns>
        public DataSet GetTranslations(string tableName)
        {
            DataSet dataSet = new DataSet();
            string quotedName = "[" + tableName.Replace("]", "]]") + "]";
            using (SqlConnection connection = new SqlConnection(this.ConnString))
            using (SqlDataAdapter adapter = new SqlDataAdapter("SELECT * FROM " + quotedName, connection))
            {
                adapter.Fill(dataSet, tableName);
            }
            return dataSet;
        }
    }
}
