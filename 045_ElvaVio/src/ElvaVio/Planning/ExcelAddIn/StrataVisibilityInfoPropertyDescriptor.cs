using System;
using System.ComponentModel;

namespace ElvaVio.Planning.ExcelAddIn
{
    /// <summary>
    /// Exposes the visibility of one stratum of a <see cref="Column"/> (by its position in the
    /// column's StrataVisibilityInfo) as a boolean property, so that a grid shows it as a check box
    /// column; a disabled stratum is read-only.
    /// </summary>
    public class StrataVisibilityInfoPropertyDescriptor : PropertyDescriptor
    {
        private readonly int strataIndex;

        public StrataVisibilityInfoPropertyDescriptor(PropertyDescriptor strataVisibilityInfoProperty, int strataIndex)
            : base(strataVisibilityInfoProperty?.Name + strataIndex, null)
        {
            if (strataVisibilityInfoProperty == null)
            {
                throw new ArgumentNullException(nameof(strataVisibilityInfoProperty));
            }

            this.strataIndex = strataIndex;
        }

        public override Type ComponentType => typeof(Column);

        public override bool IsReadOnly => false;

        public override Type PropertyType => typeof(bool);

        public override bool CanResetValue(object component) => false;

        public override object GetValue(object component)
        {
            return Info(component)?.Visible ?? false;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            var info = Info(component);
            if (info != null && info.Enabled)
            {
                info.Visible = value is bool visible && visible;
                OnValueChanged(component, EventArgs.Empty);
            }
        }

        public override bool ShouldSerializeValue(object component) => false;

        private StratumVisibilityInfo Info(object component)
        {
            var column = component as Column;
            return column != null && this.strataIndex < column.StrataVisibilityInfo.Count ? column.StrataVisibilityInfo[this.strataIndex] : null;
        }
    }
}
