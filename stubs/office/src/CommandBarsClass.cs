// Stand-in for the command bar collection of an Office host program (office.dll, namespace
// Microsoft.Office.Core). The Office host programs cannot run here; this class keeps the bars in
// memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// In-memory <see cref="CommandBars"/>.
    /// </summary>
    public class CommandBarsClass : CommandBars
    {
        /// <summary>
        /// The bars, in order.
        /// </summary>
        private readonly List<CommandBarClass> bars;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandBarsClass"/> class.
        /// </summary>
        /// <param name="bars">The bars of the host program.</param>
        public CommandBarsClass(IEnumerable<CommandBarClass> bars)
        {
            this.bars = bars.ToList();
        }

        /// <inheritdoc />
        public CommandBar this[object Index]
        {
            get
            {
                // An unknown name or an index out of range fails as it does in the host.
                CommandBarClass bar = Index is string name
                    ? this.bars.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))
                    : this.bars.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
                return bar ?? throw new COMException("Invalid index.", unchecked((int)0x80070057));
            }
        }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            return this.bars.GetEnumerator();
        }
    }
}
