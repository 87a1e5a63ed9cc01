using System;
using System.Collections.Generic;
using System.Data;
using TORSADEX.HR.HRIS.CORE;

namespace TORSADEX.HR.HRIS.CORESPONDENCE.CORE
{
    /// <summary>
    /// Entities are what letters are written about (e.g. employees, in SETUP_EMPLOYEE), described in
    /// RPT_ENTITY; their properties, in RPT_ENTITYPROPERTY, give each bookmark title its name.
    /// </summary>
    public interface IBLEntities
    {
        List<String> GetPK(int _EntityId, int _IsPrimaryKey, int _IsForeignKey);
        String GetNameByTitle(String _Title);
    }

    /// <summary>
    /// Generates one letter from a template and stores it in RPT_DOCUMENT.
    /// </summary>
    public interface IBLDocument
    {
        String GenerateDocs(int _ModuleId, int _TemplateId, DataTable _dtProperties, int _EntityId, DataTable _dtExternalEntities);
    }

    /// <summary>
    /// Templates (RPT_TEMPLATE) hold the letter's HTML with bookmarks written as [[Title]].
    /// </summary>
    public interface IBLReportTemplate
    {
        IEnvelope GetData(int _ModuleId, int _TemplateId);
        IEnvelope FindAllBookMarks(String _Document);
    }

    public interface IBLBookMarkCollection
    {
        List<IBLBookMark> Items { get; }
    }

    public interface IBLBookMark
    {
        String Entity { get; }
    }
}
