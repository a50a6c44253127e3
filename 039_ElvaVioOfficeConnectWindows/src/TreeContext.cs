/*
 * EntireTree is 0, so it is the default value.
 */
namespace ElvaVio.OfficeConnect.Windows
{
    public enum TreeContext
    {
        EntireTree = 0,
        Selected = 1
    }
}
