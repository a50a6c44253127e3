/*
 * Selection kinds numbered from 1, so the default 0 is unnamed.
 */
namespace Briterel.Crossfire.Presenters.Events {
    public enum DocumentSelectionType {
        Inline = 0x01,

        Single = 0x02,

        Multiple = 0x03
    }
}
