using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TORSADEX.HR.HRIS.CORE;
using TORSADEX.HR.HRIS.CORESPONDENCE.CORE;
using TORSADEX.HR.HRIS.CORESPONDENCE.DATA;

namespace TORSADEX.HR.HRIS.CORESPONDENCE.BUSINESSLOGIC
{
    internal class ReportTemplateBL : IBLReportTemplate
    {
        /// <summary>
        /// A bookmark is written [[Title]] in the template's HTML.
        /// </summary>
        internal static readonly Regex BookMark = new Regex(@"\[\[([^\[\]]+)\]\]");

        /// <summary>
        /// The envelope's master is a DataTable of the template's RPT_TEMPLATE row (none when the
        /// module has no such template).
        /// </summary>
        public IEnvelope GetData(int _ModuleId, int _TemplateId)
        {
            IEnvelope envelope = new Envelope();
            envelope.SetMaster(new CorespondenceData().GetTemplate(_ModuleId, _TemplateId));
            return envelope;
        }

        /// <summary>
        /// The envelope's master is an IBLBookMarkCollection with each bookmark of the document, in
        /// order, repeated ones included.
        /// </summary>
        public IEnvelope FindAllBookMarks(String _Document)
        {
            BookMarkCollection collection = new BookMarkCollection();
            foreach (Match match in BookMark.Matches(_Document ?? ""))
            {
                collection.Items.Add(new BookMarkItem(match.Groups[1].Value.Trim()));
            }
            IEnvelope envelope = new Envelope();
            envelope.SetMaster(collection);
            return envelope;
        }
    }

    internal class BookMarkCollection : IBLBookMarkCollection
    {
        private readonly List<IBLBookMark> _items = new List<IBLBookMark>();

        public List<IBLBookMark> Items
        {
            get { return _items; }
        }
    }

    internal class BookMarkItem : IBLBookMark
    {
        private readonly String _entity;

        public BookMarkItem(String _entity)
        {
            this._entity = _entity;
        }

        public String Entity
        {
            get { return _entity; }
        }
    }
}
