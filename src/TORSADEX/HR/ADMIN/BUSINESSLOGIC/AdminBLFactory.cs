/*
 * Hands out a new AdminMailQueueBL, seen only through IBLOperations, on each call.
 */
using TORSADEX.HR.HRIS.CORE;

namespace TORSADEX.HR.ADMIN.BUSINESSLOGIC
{
    public static class AdminBLFactory
    {
        public static IBLOperations GetAdminMailQueue()
        {
            return new AdminMailQueueBL();
        }
    }
}
