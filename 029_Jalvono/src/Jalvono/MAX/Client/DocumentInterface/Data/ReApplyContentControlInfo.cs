namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    /// <summary>
    /// A content control that the design template removed for the time of a design operation, to
    /// apply it again afterwards.
    /// </summary>
    public class ReApplyContentControlInfo
    {
    }
}
