using System;

namespace CrossfireDesigner
{
    /// <summary>
    /// The copy, cut and paste keys pressed in Excel; a handler returns whether it has taken the
    /// key press.
    /// </summary>
    public interface IKeyboardEvents
    {
        event Func<bool> Copy;

        event Func<bool> Cut;

        event Func<bool> Paste;
    }
}
