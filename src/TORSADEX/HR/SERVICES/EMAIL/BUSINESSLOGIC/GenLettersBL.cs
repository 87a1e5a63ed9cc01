/*
 * Forwards letter generation, table building and table-to-HTML conversion to the letters data
 * object from EmailsDataFactory. The envelope is passed through unchanged, and the data layer's
 * result is returned as is. No state is kept between calls: each method asks the factory for a new
 * data object.
 */
using System;
using System.Data;
using TORSADEX.HR.HRIS.CORE;
using TORSADEX.HR.SERVICES.EMAIL.CORE;
using TORSADEX.HR.SERVICES.EMAIL.DATA;




namespace TORSADEX.HR.SERVICES.EMAIL.BUSINESSLOGIC
{
    class GenLettersBL : IBLGenLetters
    {
        public int Insert(IEnvelope _envelope)
        {
            return 0;
        }
        public int Edit(IEnvelope _envelope)
        {
            return 0;
        }
        public int Remove(IEnvelope _envelope)
        {
            return 0;
        }
        public IEnvelope GetByID(IEnvelope _envelope)
        {
            return null;
        }
        public IEnvelope GetAll(RecordStatus _status)
        {
            return null;
        }

        public int GenerateLetters(IEnvelope _envelope)
        {
            // The as-cast yields null if the factory's object does not implement IDBGenLetters,
            // and the next line would then throw NullReferenceException. The same holds in the
            // three methods below.
            IDBGenLetters _iDbObject = EmailsDataFactory.GetGenLettersData() as IDBGenLetters;
            return _iDbObject.GenerateLetters(_envelope);
        }

        public DataTable CreateTable(IEnvelope _envelope)
        {
            IDBGenLetters _iDbObject = EmailsDataFactory.GetGenLettersData() as IDBGenLetters;
            return _iDbObject.CreateTable(_envelope);
        }

        public DataTable CreateTableForAssessor(IEnvelope _envelope)
        {
            IDBGenLetters _iDbObject = EmailsDataFactory.GetGenLettersData() as IDBGenLetters;
            return _iDbObject.CreateTableForAssessor(_envelope);
        }

        public String ConvertTableToHTML(IEnvelope _envelope)
        {
            IDBGenLetters _iDbObject = EmailsDataFactory.GetGenLettersData() as IDBGenLetters;
            return _iDbObject.ConvertTableToHTML(_envelope);
        }
    }
}
