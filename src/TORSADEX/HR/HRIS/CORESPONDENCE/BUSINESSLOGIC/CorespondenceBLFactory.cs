/*
 * Creates a new business-logic object on each call, typed only as its correspondence interface, so
 * callers never see the internal classes; nothing is cached or shared between calls.
 */
using TORSADEX.HR.HRIS.CORESPONDENCE.CORE;

namespace TORSADEX.HR.HRIS.CORESPONDENCE.BUSINESSLOGIC
{
    public static class CorespondenceBLFactory
    {
        public static IBLEntities GetEntities()
        {
            return new EntitiesBL();
        }

        public static IBLDocument GetDocument()
        {
            return new DocumentBL();
        }

        public static IBLBookMarkCollection GetBookMarkCollection()
        {
            return new BookMarkCollection();
        }

        public static IBLReportTemplate GetReportTemplate()
        {
            return new ReportTemplateBL();
        }
    }
}
