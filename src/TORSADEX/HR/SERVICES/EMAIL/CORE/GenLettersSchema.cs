/*
 * Mutable holder that pairs a module id and a template id with a DataTable and a schedule-table
 * name. Each property stores and returns its field without validation.
 */
using System;
using System.Data;

namespace TORSADEX.HR.SERVICES.EMAIL.CORE
{
    public class GenLettersSchema
    {
        private Int32 _moduleId;
        private Int32 _templateId;
        private DataTable _dt;
        private String _schedule_table;
        public Int32 ModuleId
        {
            get { return _moduleId; }
            set { _moduleId = value; }
        }
        public Int32 TemplateId
        {
            get { return _templateId; }
            set { _templateId = value; }
        }
        /// <summary>
        /// Holds a reference to the caller's table; assigning it does not copy the rows.
        /// </summary>
        public DataTable dt
        {
            get { return _dt; }
            set { _dt = value; }
        }
        public String ScheduleTable
        {
            get { return _schedule_table; }
            set { _schedule_table = value; }
        }
    }
}
