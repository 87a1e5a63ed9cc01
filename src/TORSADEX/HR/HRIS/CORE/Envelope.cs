using System;

namespace TORSADEX.HR.HRIS.CORE
{
    /// <summary>
    /// Carries one object (a schema, a DataTable, a DataView) between the layers, with an ID.
    /// </summary>
    public interface IEnvelope
    {
        Object GetMaster();
        void SetMaster(Object _master);
        String ID { get; set; }
    }

    public class Envelope : IEnvelope
    {
        private Object _master;
        private String _id;

        public Object GetMaster()
        {
            return _master;
        }

        public void SetMaster(Object _master)
        {
            this._master = _master;
        }

        public String ID
        {
            get { return _id; }
            set { _id = value; }
        }
    }
}
