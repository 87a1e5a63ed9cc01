/*
 * Puts mail on the admin queue through the IBLOperations interface by handing the envelope
 * straight to AdminMailQueueData.Create and returning its row count.
 */
using TORSADEX.HR.HRIS.CORE;
using TORSADEX.HR.ADMIN.DATA;

namespace TORSADEX.HR.ADMIN.BUSINESSLOGIC
{
    /// <summary>
    /// Only Insert does work: it queues the envelope's AdminMailQueueSchema.
    /// </summary>
    internal class AdminMailQueueBL : IBLOperations
    {
        public int Insert(IEnvelope _envelope)
        {
            return new AdminMailQueueData().Create(_envelope);
        }

        /// <summary>
        /// Edit and Remove report 0 rows, and GetByID and GetAll return null, whatever the input.
        /// </summary>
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
    }
}
