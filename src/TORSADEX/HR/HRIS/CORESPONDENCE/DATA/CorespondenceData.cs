/*
 * Runs the SQL behind the correspondence business logic, and each method creates its own Database
 * from configuration. DocumentBL uses it in this order: GetTemplate for the template row,
 * GetEntityRow for the entity's record by key values, GetPropertyName (through EntitiesBL) to map
 * each bookmark title to a column, then InsertDocument to store the filled letter.
 * GetPropertyNames serves EntitiesBL.GetPK. Lookups that match nothing give an empty result or
 * null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace TORSADEX.HR.HRIS.CORESPONDENCE.DATA
{
    /// <summary>
    /// Reads entities, properties and templates, and stores generated letters.
    /// </summary>
    internal class CorespondenceData
    {
        /// <summary>
        /// Both flags are compared for equality, so (1, 0) finds properties flagged as primary key
        /// only and leaves out those flagged as both. The names come sorted by PROP_NAME, and an
        /// unknown entity gives an empty list.
        /// </summary>
        public List<String> GetPropertyNames(int _EntityId, int _IsPrimaryKey, int _IsForeignKey)
        {
            Database database = DatabaseFactory.CreateDatabase();
            String sql =
            " SELECT RPT_ENTITYPROPERTY.PROP_NAME " +
            "   FROM RPT_ENTITYPROPERTY " +
            "  WHERE ( RPT_ENTITYPROPERTY.ENTITY_ID = @ENTITY_ID ) And " +
            "        ( RPT_ENTITYPROPERTY.PROP_ISPK = @PROP_ISPK ) And " +
            "        ( RPT_ENTITYPROPERTY.PROP_ISFK = @PROP_ISFK ) " +
            "  ORDER BY RPT_ENTITYPROPERTY.PROP_NAME ";

            DbCommand command = database.GetSqlStringCommand(sql);
            database.AddInParameter(command, "ENTITY_ID", DbType.Int32, _EntityId);
            database.AddInParameter(command, "PROP_ISPK", DbType.Int32, _IsPrimaryKey);
            database.AddInParameter(command, "PROP_ISFK", DbType.Int32, _IsForeignKey);
            List<String> names = new List<String>();
            foreach (DataRow row in database.ExecuteDataSet(command).Tables[0].Rows)
            {
                names.Add(row["PROP_NAME"].ToString());
            }
            return names;
        }

        /// <summary>
        /// Returns null when no property has that title.
        /// </summary>
        public String GetPropertyName(String _Title)
        {
            Database database = DatabaseFactory.CreateDatabase();
            String sql =
            " SELECT RPT_ENTITYPROPERTY.PROP_NAME " +
            "   FROM RPT_ENTITYPROPERTY " +
            "  WHERE ( RPT_ENTITYPROPERTY.PROP_TITLE = @PROP_TITLE ) ";

            DbCommand command = database.GetSqlStringCommand(sql);
            database.AddInParameter(command, "PROP_TITLE", DbType.String, _Title);
            DataTable result = database.ExecuteDataSet(command).Tables[0];
            // With no ORDER BY, a title shared by several properties yields whichever row the
            // server returns first.
            return result.Rows.Count > 0 ? result.Rows[0]["PROP_NAME"].ToString() : null;
        }

        /// <summary>
        /// Returns an empty table, not null, when the module has no such template;
        /// DocumentBL.GenerateDocs checks Rows.Count for that case.
        /// </summary>
        public DataTable GetTemplate(int _ModuleId, int _TemplateId)
        {
            Database database = DatabaseFactory.CreateDatabase();
            String sql =
            " SELECT * " +
            "   FROM RPT_TEMPLATE " +
            "  WHERE ( RPT_TEMPLATE.MODULE_ID = @MODULE_ID ) And " +
            "        ( RPT_TEMPLATE.TMPLT_ID = @TMPLT_ID ) ";

            DbCommand command = database.GetSqlStringCommand(sql);
            database.AddInParameter(command, "MODULE_ID", DbType.Int32, _ModuleId);
            database.AddInParameter(command, "TMPLT_ID", DbType.Int32, _TemplateId);
            return database.ExecuteDataSet(command).Tables[0];
        }

        /// <summary>
        /// The row of the entity's table whose key columns hold the given values; null when there is
        /// none. The table and column names come from RPT_ENTITY and RPT_ENTITYPROPERTY.
        /// </summary>
        public DataRow GetEntityRow(int _EntityId, Dictionary<String, String> _Keys)
        {
            Database database = DatabaseFactory.CreateDatabase();
            DbCommand entityCommand = database.GetSqlStringCommand(
                " SELECT RPT_ENTITY.ENTITY_TABLE FROM RPT_ENTITY WHERE ( RPT_ENTITY.ENTITY_ID = @ENTITY_ID ) ");
            database.AddInParameter(entityCommand, "ENTITY_ID", DbType.Int32, _EntityId);
            DataSet dsEntity = database.ExecuteDataSet(entityCommand);
            // The entity lookup runs first even when no keys are given. An unknown entity or an
            // empty key set both give null before any SQL is built on ENTITY_TABLE.
            if (dsEntity.Tables[0].Rows.Count < 1 || _Keys.Count < 1)
            {
                return null;
            }
            List<String> conditions = new List<String>();
            int i = 0;
            foreach (String key in _Keys.Keys)
            {
                // Each key's column name goes into the WHERE text, and its value is bound as
                // @KEY0, @KEY1 and so on. For example, keys {EMP_ID: E7} with table SETUP_EMPLOYEE
                // give SELECT * FROM SETUP_EMPLOYEE WHERE ( EMP_ID = @KEY0 ).
                conditions.Add("( " + key + " = " + database.BuildParameterName("KEY" + i++) + " )");
            }
            DbCommand command = database.GetSqlStringCommand(
                " SELECT * FROM " + dsEntity.Tables[0].Rows[0]["ENTITY_TABLE"].ToString() + " WHERE " + String.Join(" And ", conditions));
            i = 0;
            // A Dictionary enumerates Keys and Values in matching order, so restarting the counter
            // at 0 pairs each value with its own KEYn placeholder.
            foreach (String value in _Keys.Values)
            {
                database.AddInParameter(command, "KEY" + i++, DbType.String, value);
            }
            DataTable result = database.ExecuteDataSet(command).Tables[0];
            // If the key values match several rows, only the first is used.
            return result.Rows.Count > 0 ? result.Rows[0] : null;
        }

        /// <summary>
        /// Stores the letter under the next DOC_ID and returns its DOC_NUMBER.
        /// </summary>
        public String InsertDocument(int _TemplateId, String _KeyValues, String _Letter)
        {
            Database database = DatabaseFactory.CreateDatabase();
            // The next id is one past the largest DOC_ID, so an empty RPT_DOCUMENT starts at 1.
            DataSet dsId = database.ExecuteDataSet(CommandType.Text, " SELECT IsNull( Max( DOC_ID ), 0 ) + 1 As DOC_ID FROM RPT_DOCUMENT ");
            int docId = Convert.ToInt32(dsId.Tables[0].Rows[0]["DOC_ID"]);
            // D6 pads the id to six digits: template 12 and DOC_ID 45 give 12-000045, and an id
            // above 999999 is simply longer.
            String docNumber = _TemplateId.ToString() + "-" + docId.ToString("D6");
            String sql =
            " INSERT INTO RPT_DOCUMENT ( DOC_ID, TMPLT_ID, DOC_KEYVALUES, DOC_NUMBER, DOC_LETTER ) " +
            " VALUES ( @DOC_ID, @TMPLT_ID, @DOC_KEYVALUES, @DOC_NUMBER, @DOC_LETTER ) ";

            DbCommand command = database.GetSqlStringCommand(sql);
            database.AddInParameter(command, "DOC_ID", DbType.Int32, docId);
            database.AddInParameter(command, "TMPLT_ID", DbType.Int32, _TemplateId);
            database.AddInParameter(command, "DOC_KEYVALUES", DbType.String, _KeyValues);
            database.AddInParameter(command, "DOC_NUMBER", DbType.String, docNumber);
            database.AddInParameter(command, "DOC_LETTER", DbType.String, _Letter);
            // The DOC_NUMBER built above is returned once the insert has run; a failed insert
            // throws from ExecuteNonQuery instead.
            database.ExecuteNonQuery(command);
            return docNumber;
        }
    }
}
