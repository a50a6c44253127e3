namespace ElvaVio.OfficeConnect.Windows.Controls
{
    using System;

    /// <summary>
    /// The new state of a check box.
    /// </summary>
    public class CheckBoxCheckedChangedEventArgs : EventArgs
    {
        public CheckBoxCheckedChangedEventArgs(bool isChecked)
        {
            this.Checked = isChecked;
        }

        public bool Checked { get; }
    }
}
