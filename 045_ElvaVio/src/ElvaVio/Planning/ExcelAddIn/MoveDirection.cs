/*
 * Direction passed to MoveVerticalDimensions for reordering vertical cube sheet dimensions.
 */
namespace ElvaVio.Planning.ExcelAddIn
{
    public enum MoveDirection
    {
        Up,
        Down
    }
}
