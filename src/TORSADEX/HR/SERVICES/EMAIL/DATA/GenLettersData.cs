/*
 * Produces letters from correspondence templates and builds the tables and HTML used in schedule
 * emails. GenerateLetters reads a GenLettersSchema from the envelope, looks up the template's
 * entity and its key columns, collects the template's bookmarks with Populate_ExternalEntities,
 * then calls the correspondence document generator once per candidate row. CreateTable and
 * CreateTableForAssessor turn a schedule DataTable into a string-only "dtTarget" table, keeping
 * only rows flagged for email. ConvertTableToHTML renders a DataView as an HTML table and leaves
 * out the column whose index is the envelope ID.
 */
using System;
using System.Collections.Generic;
using TORSADEX.HR.HRIS.CORE;
using TORSADEX.HR.HRIS.CORESPONDENCE.BUSINESSLOGIC;
using TORSADEX.HR.SERVICES.EMAIL.CORE;
using TORSADEX.HR.HRIS.CORESPONDENCE.CORE;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.IO;

namespace TORSADEX.HR.SERVICES.EMAIL.DATA
{
    /// <summary>
    /// Apart from the letter and table members, the ICRUDOperations members are placeholders.
    /// </summary>
    internal class GenLettersData : IDBGenLetters
    {

        #region ICRUDOperations Members

        /// <summary>
        /// Activation is not offered here; both Activate and Deactivate throw
        /// NotSupportedException.
        /// </summary>
        public int Activate(IEnvelope _envelope)
        {
            throw new NotSupportedException();
        }

        public int Deactivate(IEnvelope _envelope)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Create, Update and Delete return 0, and the two selects return null, without reading the
        /// envelope.
        /// </summary>
        public int Create(IEnvelope _envelope)
        {
            return 0;

        }

        public int Update(IEnvelope _envelope)
        {
            return 0;
        }

        public int Delete(IEnvelope _envelope)
        {
            return 0;
        }

        public IEnvelope SelectByID(IEnvelope _envelope)
        {
            return null;
        }

        public IEnvelope SelectAll(RecordStatus _status)
        {
            return null;
        }

        #endregion

        #region IDBGenLetters Members

        /// <summary>
        /// Returns 1 once every candidate row has been passed to GenerateDocs, and -1 as soon as
        /// any step throws; documents generated before the failure are not undone.
        /// </summary>
        public int GenerateLetters(IEnvelope _Envelope)
        {
            IBLEntities objIBLEntities = CorespondenceBLFactory.GetEntities() as IBLEntities;
            IBLDocument objIBLDocument = CorespondenceBLFactory.GetDocument() as IBLDocument;
            // The envelope's master must be a GenLettersSchema; with any other object the cast
            // yields null and the first property read throws, so the method returns -1.
            GenLettersSchema objGenLettersSchema = _Envelope.GetMaster() as GenLettersSchema;

            DataTable dtProperties = new DataTable();
            DataTable dtExternalEntities = new DataTable();
            DataView dvExternalEntities = new DataView();
            DataTable dtCandidates = new DataTable();
            int intTemplateId;
            int intModuleId;
            int intEntityId;
            int j, i;
            List<string> _PropertyNames = new List<string>();
            string strDestPath = string.Empty;
            string ScheduleTable = string.Empty;

            try
            {
                // Module and template IDs pick the template; dt holds one row per candidate and
                // ScheduleTable is the value given to every "Table" bookmark.
                intModuleId = objGenLettersSchema.ModuleId;
                intTemplateId = objGenLettersSchema.TemplateId;
                dtCandidates = objGenLettersSchema.dt;
                ScheduleTable = objGenLettersSchema.ScheduleTable;

                //1.getting Entity and its key columns
                intEntityId = GetEntityId(intTemplateId);
                // These key-column names become both the columns of dtProperties and the column
                // names read from each candidate row.
                _PropertyNames = objIBLEntities.GetPK(intEntityId, 1, 0);

                //2. Building the dtProperties
                for (j = 0; j <= _PropertyNames.Count - 1; j++)
                {
                    // dtProperties gets one column per key name, so a single row can carry one
                    // candidate's full key.
                    dtProperties.Columns.Add(_PropertyNames[j]);
                }

                //3. Re populating the ExternalEntities
                dtExternalEntities = Populate_ExternalEntities(intModuleId, intTemplateId);

                //4. generate documents one by one
                for (i = 0; i <= dtCandidates.Rows.Count - 1; i++)
                {

                    //4.1 CURRENTLY FILLTING WITH ONLY EMPLOYEE_ID.
                    //MAKING IT GENERIC WOULD BE A DIFFICULT TASK
                    dtCandidates.Columns[0].ColumnName = "EMP_ID";

                    //4.2 building the dtProperties row: one row holding all the candidate's key values
                    dtProperties.Rows.Add(dtProperties.NewRow());
                    // Every key name must also exist as a column of the candidate table; the first
                    // candidate column is renamed EMP_ID above so a key named EMP_ID can be found,
                    // and any other missing name makes the indexer throw.
                    for (j = 0; j <= _PropertyNames.Count - 1; j++)
                    {
                        // Fills the single row just added, the last row, with this candidate's
                        // value for each key column.
                        dtProperties.Rows[dtProperties.Rows.Count - 1][_PropertyNames[j]] = dtCandidates.Rows[i][_PropertyNames[j]];
                    }

                    //4.3 Reassing the values of the Entity(not Table) as usual
                    //i.e CURRENT PROGRAM DATE etc
                    for (j = 0; j <= dtExternalEntities.Rows.Count - 1; j++)
                    {
                        // Only bookmarks whose Entity is exactly "Table" are reassigned; other
                        // rows keep what Populate_ExternalEntities put there, such as today's
                        // date.
                        if (dtExternalEntities.Rows[j]["Entity"].ToString() == "Table")
                        {
                            // The same ScheduleTable value is written on every pass, so each
                            // candidate's document gets identical table data.
                            dtExternalEntities.Rows[j]["EntityData"] = ScheduleTable;
                        }
                    }

                    //4.4 calling IBLDocument.GenerateDocs
                    strDestPath = objIBLDocument.GenerateDocs(intModuleId, intTemplateId, dtProperties, intEntityId, dtExternalEntities);
                    //strDestPath = destination path

                    //4.5 refreshing the dtProperties
                    dtProperties.Rows.Clear();

                }
            }
            catch (Exception ex)
            {
                // The message is computed but nothing is logged or returned from it; callers only
                // see -1.
                string _msg = Utilities.GetExceptionMessage(ex.Message);
                return -1;
            }

            // Also reached when the candidate table has no rows, in which case no document is
            // generated.
            return 1;
        }

        /// <summary>
        /// Returns the Entity_Id of the active template with the given ID, or 0 when no active
        /// template matches or its Entity_Id is empty.
        /// </summary>
        private int GetEntityId(int _TmpltId)
        {
            string strQuery;

            Database dbHR = DatabaseFactory.CreateDatabase();

            strQuery = "   Select RPT_TEMPLATE.Tmplt_Id, " +
                      "          RPT_TEMPLATE.Entity_Id As Entity_Id " +
                      "    From RPT_TEMPLATE " +
                      "    Where ( RPT_TEMPLATE.Tmplt_Active = 1 ) And " +
                      "          ( RPT_TEMPLATE.Tmplt_Id = " + _TmpltId.ToString() + " ) ";

            // Uses the default database from the Enterprise Library configuration.
            DataSet dsEntity = dbHR.ExecuteDataSet(CommandType.Text, strQuery);

            // Only the first returned row is used.
            if (dsEntity.Tables[0].Rows.Count > 0)
            {
                if (!(dsEntity.Tables[0].Rows[0]["Entity_Id"] == null))
                {
                    // A database NULL arrives as DBNull, whose ToString is empty, so this test is
                    // what turns a NULL Entity_Id into the 0 result.
                    if (dsEntity.Tables[0].Rows[0]["Entity_Id"].ToString() != "")
                        return System.Convert.ToInt32(dsEntity.Tables[0].Rows[0]["Entity_Id"].ToString());
                }
            }
            // 0 then flows into GetPK and GenerateDocs as the entity ID.
            return 0;
        }

        /// <summary>
        /// Builds a two-column table, Entity and EntityData, with one row per distinct bookmark
        /// found in the template document; the EntityData is set only for entities whose name is
        /// "today", the rest are left empty for the caller to fill.
        /// </summary>
        private DataTable Populate_ExternalEntities(int _ModId, int _TemplateId)
        {
            IBLBookMarkCollection objIBLBookMarkCollection = CorespondenceBLFactory.GetBookMarkCollection();
            IBLReportTemplate objIBLReportTemplate = CorespondenceBLFactory.GetReportTemplate() as IBLReportTemplate;
            IBLEntities objIBLEntities = CorespondenceBLFactory.GetEntities() as IBLEntities;
            DataTable dt = new DataTable();
            DataView dv = new DataView();
            DataTable dtReportTemplate = new DataTable();


            // When the template has no document this placeholder text, not a document, is what
            // gets searched for bookmarks.
            string strDoc = "There is no document attached with this template.";

            //1. Getting the template document
            dtReportTemplate = objIBLReportTemplate.GetData(_ModId, _TemplateId).GetMaster() as DataTable;

            // If the template lookup returns no rows, the returned table has no columns and no
            // rows, so the caller's "Table" loop does nothing.
            if (dtReportTemplate.Rows.Count > 0)
            {
                if (!(dtReportTemplate.Rows[0]["Tmplt_Document"] == null))
                {
                    // DBNull gives an empty string here, so a NULL document also falls back to the
                    // placeholder text.
                    if (dtReportTemplate.Rows[0]["Tmplt_Document"].ToString() != "")
                    {
                        strDoc = dtReportTemplate.Rows[0]["Tmplt_Document"].ToString();
                    }
                    else
                    {
                        strDoc = "There is no document attached with this template.";
                    }
                }
                else
                {
                    strDoc = "There is no document attached with this template.";
                }

                //1. Building the dtProperties
                dt.Columns.Add("Entity");
                // Columns are added only inside this branch, which is why an unknown template
                // yields a column-less table.
                dt.Columns.Add("EntityData");

                //2. Getting the EntityNames from strDoc
                objIBLBookMarkCollection = objIBLReportTemplate.FindAllBookMarks(strDoc).GetMaster() as IBLBookMarkCollection;

                //3. taking dt dataview and sorting it on Entity
                dv = dt.DefaultView;
                // DataView.Find searches on the sort key, so sorting on Entity is what lets the
                // loop below look bookmarks up by name.
                dv.Sort = "Entity";

                //4. taking dt dataview and checking for the existance of the Entity recieved above
                //in the dt. If its not existing add the entity and its individual value.
                //e.g one of the currentprogramentity would be CURRENTPROGRAMDATE and its value would 
                //be the current Date.
                foreach (IBLBookMark objIBLBookMark in objIBLBookMarkCollection.Items)
                {
                    // Find returns -1 when no row has this Entity; the view tracks rows added
                    // during the loop, so a bookmark that appears twice in the document gets only
                    // one row.
                    int j = dv.Find(objIBLBookMark.Entity);
                    if (j < 0)
                    {
                        dt.Rows.Add(dt.NewRow());

                        // Maps the bookmark title to a property name, which is then compared
                        // case-insensitively after trimming.
                        string propertyName = objIBLEntities.GetNameByTitle(objIBLBookMark.Entity);

                        dt.Rows[dt.Rows.Count - 1]["Entity"] = objIBLBookMark.Entity;

                        // For example a title whose property name is " Today " matches, and its
                        // row gets the current date with no time part.
                        if (propertyName.ToLower().Trim() == "today")
                        {
                            // Only this case sets EntityData; every other new row keeps a null
                            // EntityData.
                            dt.Rows[dt.Rows.Count - 1]["EntityData"] = DateTime.Today;
                        }

                    }
                }

                //5. refreshing the dataview dv
                dv.Sort = "";
            }
            // The sort is cleared before returning, so callers get the view unsorted.
            return dt;
        }
        /// <summary>
        /// Copies schedule rows into a five-column string table for step-participant emails,
        /// skipping rows not flagged for email; a null or empty source gives the empty "dtTarget"
        /// table with columns only.
        /// </summary>
        public DataTable CreateTable(IEnvelope _Envelope)
        {
            DataTable FinalTable = new DataTable();
           
            DataColumn colStep = new DataColumn();
            DataColumn colStartDate = new DataColumn();
            DataColumn colEndDate = new DataColumn();
            DataColumn colCandidateId = new DataColumn();
            DataColumn colAppraiserName = new DataColumn();
            DataRow r;
            DataTable dtTable = _Envelope.GetMaster() as DataTable;          

            //Step
            colStep.Caption = "Step";
            colStep.ColumnName = "Step";
            // Every column is typed as String, so dates are stored as already formatted text.
            colStep.DataType = System.Type.GetType("System.String");
            FinalTable.Columns.Add(colStep);

            //Schedule Start Date
            colStartDate.Caption = "Schedule Start Date";
            colStartDate.ColumnName = "Schedule Start Date";
            colStartDate.DataType = System.Type.GetType("System.String");
            FinalTable.Columns.Add(colStartDate);

            //Schedule End Date
            colEndDate.Caption = "Schedule End Date";
            colEndDate.ColumnName = "Schedule End Date";
            colEndDate.DataType = System.Type.GetType("System.String");
            FinalTable.Columns.Add(colEndDate);

            //CandidateId
            colCandidateId.Caption = "ASMSCH_CANDIDATEID";
            colCandidateId.ColumnName = "ASMSCH_CANDIDATEID";
            colCandidateId.DataType = System.Type.GetType("System.String");
            FinalTable.Columns.Add(colCandidateId);

            //Appraiser's Name
            colAppraiserName.Caption = "Appraiser's Name";
            colAppraiserName.ColumnName = "Appraiser's Name";
            colAppraiserName.DataType = System.Type.GetType("System.String");
            FinalTable.Columns.Add(colAppraiserName);
            // The null check is needed because the as-cast yields null when the master is not a
            // DataTable.
            if (!(dtTable == null) && dtTable.Rows.Count > 0)
            {                //Fill Values
                for (int i = 0; i <= dtTable.Rows.Count - 1; i++)
                {
                    //Check if we should send email or not
                    if (!(dtTable.Rows[i]["ASMSCHDT_SENDEMAIL"] != null && dtTable.Rows[i]["ASMSCHDT_SENDEMAIL"].ToString().Trim() != "" && dtTable.Rows[i]["ASMSCHDT_SENDEMAIL"].ToString().Trim() != "0"))
                        continue;
                    
                    // The row is added before it is filled, so the later assignments address it as
                    // the last row.
                    r = FinalTable.NewRow();
                    FinalTable.Rows.Add(r);
                    //Step
                    if ((dtTable.Rows[i]["PLNSTG_TITLE"] != null) && dtTable.Rows[i]["PLNSTG_TITLE"].ToString() != "")
                    {
                        FinalTable.Rows[FinalTable.Rows.Count - 1]["Step"] = dtTable.Rows[i]["PLNSTG_TITLE"].ToString();
                    }
                    else
                    {
                        FinalTable.Rows[FinalTable.Rows.Count - 1]["Step"] = "";
                    }

                    //colStartDate
                    if ((dtTable.Rows[i]["ASMSCHDT_DATESCHEDULED"] != null) && dtTable.Rows[i]["ASMSCHDT_DATESCHEDULED"].ToString() != "")
                    {
                        // Parsed with the current culture; a value that does not parse throws out
                        // of this method, since it has no catch.
                        DateTime dtTemp = Convert.ToDateTime(dtTable.Rows[i]["ASMSCHDT_DATESCHEDULED"].ToString());
                        // "dd/MMM/yyyy" gives a two-digit day, abbreviated month name and
                        // four-digit year separated by slashes; an empty source date leaves the
                        // cell DBNull.
                        FinalTable.Rows[FinalTable.Rows.Count - 1]["Schedule Start Date"] = dtTemp.ToString("dd/MMM/yyyy");
                    }

                    //colEndDate
                    if ((dtTable.Rows[i]["ASMSCHDT_DATESCHEDULEDEND"] != null) && dtTable.Rows[i]["ASMSCHDT_DATESCHEDULEDEND"].ToString() != "")
                    {
                        DateTime dtTemp = Convert.ToDateTime(dtTable.Rows[i]["ASMSCHDT_DATESCHEDULEDEND"].ToString());
                        FinalTable.Rows[FinalTable.Rows.Count - 1]["Schedule End Date"] = dtTemp.ToString("dd/MMM/yyyy");
                    }         
      
                    // The candidate ID and appraiser name are copied without checks, so DBNull
                    // becomes an empty string and a missing column throws.
                    FinalTable.Rows[FinalTable.Rows.Count - 1]["ASMSCH_CANDIDATEID"] = dtTable.Rows[i]["ASMSCH_CANDIDATEID"].ToString();
                    FinalTable.Rows[FinalTable.Rows.Count - 1]["Appraiser's Name"] = dtTable.Rows[i]["Appraiser_Name"].ToString();
                }
            }

            // Both table builders name their result "dtTarget".
            FinalTable.TableName = "dtTarget";
            return FinalTable;
        }
        /// <summary>
        /// Same filtering and date handling as CreateTable, but the output carries the assessor ID
        /// and the assessee name instead of the candidate ID and appraiser name.
        /// </summary>
        public DataTable CreateTableForAssessor(IEnvelope _Envelope)
        {
            DataTable FinalTable = new DataTable();

            DataColumn colStep = new DataColumn();
            DataColumn colStartDate = new DataColumn();
            DataColumn colEndDate = new DataColumn();
            DataColumn colAssessorId = new DataColumn();
            DataColumn colAsseseName = new DataColumn();
            DataRow r;
            DataTable dtTable = _Envelope.GetMaster() as DataTable;
            

            //Step
            colStep.Caption = "Step";
            colStep.ColumnName = "Step";
            colStep.DataType = System.Type.GetType("System.String");
            FinalTable.Columns.Add(colStep);

            //Schedule Start Date
            colStartDate.Caption = "Schedule Start Date";
            colStartDate.ColumnName = "Schedule Start Date";
            colStartDate.DataType = System.Type.GetType("System.String");
            FinalTable.Columns.Add(colStartDate);

            //Schedule End Date
            colEndDate.Caption = "Schedule End Date";
            colEndDate.ColumnName = "Schedule End Date";
            colEndDate.DataType = System.Type.GetType("System.String");
            FinalTable.Columns.Add(colEndDate);

            //Assessor Id
            colAssessorId.Caption = "SchAsr_AssessorId";
            colAssessorId.ColumnName = "SchAsr_AssessorId";
            colAssessorId.DataType = System.Type.GetType("System.String");
            FinalTable.Columns.Add(colAssessorId);

            //Assessee Name
            colAsseseName.Caption = "Assesse Name";
            colAsseseName.ColumnName = "Assesse Name";
            colAsseseName.DataType = System.Type.GetType("System.String");
            FinalTable.Columns.Add(colAsseseName);
            
            if (!(dtTable == null) && dtTable.Rows.Count > 0)
            {
                //Fill Values
                for (int i = 0; i <= dtTable.Rows.Count - 1; i++)
                {
                    //Check if we should send email or not
                    if (!(dtTable.Rows[i]["ASMSCHDT_SENDEMAIL"] != null && dtTable.Rows[i]["ASMSCHDT_SENDEMAIL"].ToString().Trim() != "" && dtTable.Rows[i]["ASMSCHDT_SENDEMAIL"].ToString().Trim() != "0"))
                        continue;
                    
                    r = FinalTable.NewRow();
                    FinalTable.Rows.Add(r);
                    //Step
                    if ((dtTable.Rows[i]["PLNSTG_TITLE"] != null) && dtTable.Rows[i]["PLNSTG_TITLE"].ToString() != "")
                    {
                        FinalTable.Rows[FinalTable.Rows.Count - 1]["Step"] = dtTable.Rows[i]["PLNSTG_TITLE"].ToString();
                    }
                    else
                    {
                        FinalTable.Rows[FinalTable.Rows.Count - 1]["Step"] = "";
                    }

                    //colStartDate
                    if ((dtTable.Rows[i]["ASMSCHDT_DATESCHEDULED"] != null) && dtTable.Rows[i]["ASMSCHDT_DATESCHEDULED"].ToString() != "")
                    {
                        DateTime dtTemp = Convert.ToDateTime(dtTable.Rows[i]["ASMSCHDT_DATESCHEDULED"].ToString());
                        FinalTable.Rows[FinalTable.Rows.Count - 1]["Schedule Start Date"] = dtTemp.ToString("dd/MMM/yyyy");
                    }

                    //colEndDate
                    if ((dtTable.Rows[i]["ASMSCHDT_DATESCHEDULEDEND"] != null) && dtTable.Rows[i]["ASMSCHDT_DATESCHEDULEDEND"].ToString() != "")
                    {
                        DateTime dtTemp = Convert.ToDateTime(dtTable.Rows[i]["ASMSCHDT_DATESCHEDULEDEND"].ToString());
                        FinalTable.Rows[FinalTable.Rows.Count - 1]["Schedule End Date"] = dtTemp.ToString("dd/MMM/yyyy");
                    }
                    //AssessorId
                    FinalTable.Rows[FinalTable.Rows.Count - 1]["SchAsr_AssessorId"] = dtTable.Rows[i]["SchAsr_AssessorId"].ToString();
                    // A blank or whitespace-only assessee name is stored as an empty string;
                    // otherwise the untrimmed value is copied.
                    if (!(dtTable.Rows[i]["Asesee_Name"] != null && dtTable.Rows[i]["Asesee_Name"].ToString().Trim() != ""))
                    {
                        FinalTable.Rows[FinalTable.Rows.Count - 1]["Assesse Name"] = "";
                    }
                    else
                    {
                        FinalTable.Rows[FinalTable.Rows.Count - 1]["Assesse Name"] = dtTable.Rows[i]["Asesee_Name"].ToString();
                    }
                }
            }
            FinalTable.TableName = "dtTarget";
            return FinalTable;
        }

        /// <summary>
        /// Renders the envelope's DataView as a bordered HTML table, with a header row from the
        /// column captions and one row per view row, leaving out the column whose index equals the
        /// envelope ID.
        /// </summary>
        public string ConvertTableToHTML(IEnvelope _Envelope)
        {
            StringWriter swHtml = new StringWriter();
            int i, j;
            string strCellValue;
            // The master must be a DataView; rows are taken from the view, so its filter and sort
            // decide which rows appear and in what order.
            DataView dvTable = _Envelope.GetMaster() as DataView;
            // The ID is parsed as a zero-based column index; for example an ID of "3" hides the
            // fourth column, and an ID outside the column range hides nothing.
            int intHiddenColumn = Convert.ToInt32(_Envelope.ID);

            swHtml.Write("<html>");
            swHtml.Write("<head>");
            swHtml.Write("<title>");
            swHtml.Write("Page-");
            // A new GUID in the title gives each generated page a different title.
            swHtml.Write(Guid.NewGuid().ToString());
            swHtml.Write("</title>");
            swHtml.Write("</head>");
            swHtml.Write("<body>");
            swHtml.Write("<table border='1px' cellpadding='5' cellspacing='0' ");
            swHtml.Write("style='border: solid 1px Silver; font-size: x-small;'>");

            //Header row, the column given by the envelope ID is left out
            swHtml.Write("<tr align='left' valign='top'>");
            // Columns come from the view's underlying table, so every column except the hidden one
            // is shown.
            for (j = 0; j <= dvTable.Table.Columns.Count - 1; j++)
            {
                if (j != intHiddenColumn)
                {
                    swHtml.Write("<td align='left' valign='top'>");
                    // Captions and cell values are HTML-encoded, so characters such as < and &
                    // appear as text instead of markup.
                    swHtml.Write(System.Net.WebUtility.HtmlEncode(dvTable.Table.Columns[j].Caption));
                    swHtml.Write("</td>");
                }
            }
            swHtml.Write("</tr>");

            //Data rows
            for (i = 0; i <= dvTable.Count - 1; i++)
            {
                swHtml.Write("<tr align='left' valign='top'>");
                for (j = 0; j <= dvTable.Table.Columns.Count - 1; j++)
                {
                    if (j != intHiddenColumn)
                    {
                        // Cells are read by column position, so the same index skips the same
                        // column in the header and in every data row.
                        strCellValue = dvTable[i][j].ToString();
                        swHtml.Write("<td align='left' valign='top'>");
                        swHtml.Write(System.Net.WebUtility.HtmlEncode(strCellValue));
                        swHtml.Write("</td>");
                    }
                }
                swHtml.Write("</tr>");
            }

            swHtml.Write("</table>");
            swHtml.Write("</body>");
            swHtml.Write("</html>");
            // Returns the whole document as one string without line breaks.
            return swHtml.ToString();
        }

        
        #endregion
    }
}
