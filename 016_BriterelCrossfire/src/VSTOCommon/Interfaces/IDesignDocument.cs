namespace Briterel.Crossfire.VSTOCommon.Interfaces
{
    /// <summary>
    /// A document of the host Office application that the designer works on.
    /// </summary>
    public interface IDesignDocument
    {
    }
}
