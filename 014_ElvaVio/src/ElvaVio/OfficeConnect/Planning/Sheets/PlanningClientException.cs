/*
 * Carries a planning client error that may be tagged with a string Key, such as one of the two
 * constants below.
 */
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Planning.Sheets
{
  public class PlanningClientException : ProductException
  {
    public const string OfficeConnectFailedAuthenticationKey = "office-connect-failed-authentication";
    public const string CheckBoxColumnError = "check-box-column-error";

    /// <summary>
    /// Only the (key, message) constructor sets Key; every other constructor leaves it null.
    /// </summary>
    public string Key { get; }

    public PlanningClientException() : base() { }
    public PlanningClientException(string message) : base(message) { }
    public PlanningClientException(string key, string message) : base(message) { Key = key; }
    public PlanningClientException(string message, System.Exception inner) : base(message, inner) { }
  }
}
