using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElvaVio.Common.Office.CustomUi
{
    /// <summary>
    /// The controls whose callbacks a <see cref="CustomUiManager"/> answers.
    /// </summary>
    public class OfficeControlCollection : Collection<OfficeControl>
    {
        /// <summary>
        /// Adds the provided controls, in their order.
        /// </summary>
        /// <param name="controls">The controls to add.</param>
        public void Add(IEnumerable<OfficeControl> controls)
        {
            foreach (var control in controls)
            {
                this.Add(control);
            }
        }
    }
}
