/*
 * Formats for showing a value. The lowercase aliases share the values of Numeric, Percentage and
 * Text, so they compare equal to them.
 */
namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    public enum DisplayAsType
    {
        Numeric,
        Currency,
        Percentage,
        UseAccount,
        Date,
        Text,
        Invalid,
        percent = Percentage,
        text = Text,
        @decimal = Numeric,
        @string = Text
    }
}
