using System.ComponentModel;
using System.Runtime.CompilerServices;
using CUserDimension = ElvaVio.Planning.Client.Stratum;
using CUserDimensionVisibilityInfo = ElvaVio.Planning.Client.ExcelPlanning.StratumVisibilityInfo;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Whether one stratum of a display options column is shown. The visibility is written through
    /// to the column's stored entry for the stratum, when it has one; a disabled stratum cannot be
    /// shown by the user.
    /// </summary>
    public class StratumVisibilityInfo : INotifyPropertyChanged
    {
        private readonly CUserDimensionVisibilityInfo officeVisibilityInfo;
        private bool visible;
        private bool enabled = true;

        public StratumVisibilityInfo(CUserDimension stratum, CUserDimensionVisibilityInfo officeVisibilityInfo)
        {
            if (stratum == null)
            {
                throw new System.ArgumentNullException(nameof(stratum));
            }

            this.Id = stratum.Id;
            this.Name = stratum.Name;
            this.officeVisibilityInfo = officeVisibilityInfo;
            this.visible = officeVisibilityInfo?.Visible ?? false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; }

        public string Name { get; }

        public bool Visible
        {
            get
            {
                return this.visible;
            }

            set
            {
                if (this.visible == value)
                {
                    return;
                }

                this.visible = value;
                if (this.officeVisibilityInfo != null)
                {
                    this.officeVisibilityInfo.Visible = value;
                }

                this.OnPropertyChanged();
            }
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                if (this.enabled == value)
                {
                    return;
                }

                this.enabled = value;
                this.OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
