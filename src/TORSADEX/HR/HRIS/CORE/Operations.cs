namespace TORSADEX.HR.HRIS.CORE
{
    /// <summary>
    /// Which records a GetAll or SelectAll call asks for.
    /// </summary>
    public enum RecordStatus
    {
        Active,
        Inactive,
        All
    }

    /// <summary>
    /// The operations of a business-logic class.
    /// </summary>
    public interface IBLOperations
    {
        int Insert(IEnvelope _envelope);
        int Edit(IEnvelope _envelope);
        int Remove(IEnvelope _envelope);
        IEnvelope GetByID(IEnvelope _envelope);
        IEnvelope GetAll(RecordStatus _status);
    }

    /// <summary>
    /// The operations of a data class.
    /// </summary>
    public interface ICRUDOperations
    {
        int Create(IEnvelope _envelope);
        int Update(IEnvelope _envelope);
        int Delete(IEnvelope _envelope);
        IEnvelope SelectByID(IEnvelope _envelope);
        IEnvelope SelectAll(RecordStatus _status);
    }
}
