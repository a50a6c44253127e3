using System;
using System.ComponentModel;
using Jalvono.MAX.Common.Data.Linking;

namespace Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking
{
    /// <summary>
    /// A row of the link manager grid: one link of the document and whether the user selected it.
    /// </summary>
    public class LinkedDataItem : INotifyPropertyChanged
    {
        private bool isSelected;

        public LinkedDataItem(LinkedFolioDisplayInfo linkedFolioDisplayInfo)
        {
            this.LinkedFolioDisplayInfo = linkedFolioDisplayInfo ?? throw new ArgumentNullException(nameof(linkedFolioDisplayInfo));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The link shown in the row.
        /// </summary>
        public LinkedFolioDisplayInfo LinkedFolioDisplayInfo { get; }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsSelected)));
                }
            }
        }
    }
}
