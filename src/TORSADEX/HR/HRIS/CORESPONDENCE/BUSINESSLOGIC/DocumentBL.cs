using System;
using System.Collections.Generic;
using System.Data;
using TORSADEX.HR.HRIS.CORESPONDENCE.CORE;
using TORSADEX.HR.HRIS.CORESPONDENCE.DATA;

namespace TORSADEX.HR.HRIS.CORESPONDENCE.BUSINESSLOGIC
{
    internal class DocumentBL : IBLDocument
    {
        /// <summary>
        /// Fills every [[Title]] bookmark of the template: from _dtExternalEntities (columns Entity,
        /// EntityData) where its row has data, else from the column that the title names in the
        /// entity's row that _dtProperties' key values select, else with nothing. Stores the letter
        /// in RPT_DOCUMENT under the key values (joined by commas) and returns its DOC_NUMBER.
        /// </summary>
        public String GenerateDocs(int _ModuleId, int _TemplateId, DataTable _dtProperties, int _EntityId, DataTable _dtExternalEntities)
        {
            CorespondenceData data = new CorespondenceData();
            DataTable dtTemplate = data.GetTemplate(_ModuleId, _TemplateId);
            if (dtTemplate.Rows.Count < 1)
            {
                throw new ArgumentException("There is no template " + _TemplateId + " in module " + _ModuleId + ".");
            }

            // dtProperties holds one row: the candidate's value of each key column.
            Dictionary<String, String> keys = new Dictionary<String, String>();
            foreach (DataColumn column in _dtProperties.Columns)
            {
                keys[column.ColumnName] = _dtProperties.Rows[0][column].ToString();
            }
            DataRow entityRow = data.GetEntityRow(_EntityId, keys);

            String letter = ReportTemplateBL.BookMark.Replace(dtTemplate.Rows[0]["Tmplt_Document"].ToString(), match =>
            {
                String title = match.Groups[1].Value.Trim();
                foreach (DataRow external in _dtExternalEntities.Rows)
                {
                    if (external["Entity"].ToString() == title && external["EntityData"].ToString() != "")
                    {
                        return external["EntityData"].ToString();
                    }
                }
                String name = new EntitiesBL().GetNameByTitle(title);
                if (entityRow != null && entityRow.Table.Columns.Contains(name))
                {
                    return entityRow[name].ToString();
                }
                return "";
            });

            return data.InsertDocument(_TemplateId, String.Join(",", keys.Values), letter);
        }
    }
}
