/*
 * Data-layer contracts for emails and letters. Each adds Activate, Deactivate and the generation
 * or table methods to ICRUDOperations. EmailsData implements IDBEmails: its GenerateEmails returns
 * 1 or -1, and the other two senders return the mail-queue insert result or -1.
 */
using System;
using System.Data;
using TORSADEX.HR.HRIS.CORE;

namespace TORSADEX.HR.SERVICES.EMAIL.CORE
{
    public interface IDBEmails : ICRUDOperations
    {
        int Activate(IEnvelope _envelope);

        int Deactivate(IEnvelope _envelope);

        int GenerateEmails(IEnvelope _envelope);

        int GenerateEmails_ByDocId(IEnvelope _envelope);
        int SendEmailToEmployees(IEnvelope _envelope);
    }

    public interface IDBGenLetters : ICRUDOperations
    {
        int Activate(IEnvelope _envelope);

        int Deactivate(IEnvelope _envelope);

        int GenerateLetters(IEnvelope _envelope);

        DataTable CreateTable(IEnvelope _envelope);

        DataTable CreateTableForAssessor(IEnvelope _envelope);

        String ConvertTableToHTML(IEnvelope _envelope);

    }

}
