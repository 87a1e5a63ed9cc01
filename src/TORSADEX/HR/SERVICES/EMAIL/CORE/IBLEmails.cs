/*
 * Business-logic contracts for emails and generated letters, both extending IBLOperations. Each
 * method has the same signature as its IDBEmails or IDBGenLetters counterpart, so GenLettersBL can
 * forward calls one to one.
 */
using System;
using System.Data;
using TORSADEX.HR.HRIS.CORE;

namespace TORSADEX.HR.SERVICES.EMAIL.CORE
{
    public interface IBLEmails : IBLOperations
    {
        int GenerateEmails(IEnvelope _envelope);
        int GenerateEmails_ByDocId(IEnvelope _envelope);
        int SendEmailToEmployees(IEnvelope _envelope);
    }


    public interface IBLGenLetters : IBLOperations
    {
        int GenerateLetters(IEnvelope _envelope);
        DataTable CreateTable(IEnvelope _envelope);
        DataTable CreateTableForAssessor(IEnvelope _envelope);
        String ConvertTableToHTML(IEnvelope _envelope);
    }
}
