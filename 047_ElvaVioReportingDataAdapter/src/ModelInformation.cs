using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Defines information returned during calls to modify the model. Any information that 
    /// can't be directly returned in a call should be stored here for retrieval.
    /// </summary>
    public class ModelInformation
    {
        /// <summary>
        /// Gets a value indicating whether the elements passed into a call are current.
        /// Elements that are not current might mean the call failed or succeeded with warnings.
        /// </summary>
        public bool AreElementsCurrent { get; }

        /// <summary>
        /// Gets a list of additional information or warning messages, if any, about the call.
        /// </summary>
        public IEnumerable<ResultMessage> Messages { get; } = Array.Empty<ResultMessage>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelInformation"/> class.
        /// </summary>
        public ModelInformation()
        {
            // With no arguments the elements count as current and there are no messages.
            this.AreElementsCurrent = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelInformation"/> class.
        /// </summary>
        /// <param name="areElementsCurrent">Early exit flag for whether the passed in elements are still current.</param>
        public ModelInformation(bool areElementsCurrent)
        {
            // Messages keep their empty default, so they are never null.
            this.AreElementsCurrent = areElementsCurrent;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelInformation"/> class.
        /// </summary>
        /// <param name="areElementsCurrent">Early exit flag for whether the passed in elements are still current.</param>
        /// <param name="messages">Logged information messages from any operation performed.</param>
        public ModelInformation(bool areElementsCurrent, IEnumerable<ResultMessage> messages)
        : this(areElementsCurrent)
        {
            // A null collection leaves Messages as the empty array, so readers never need to check
            // for null.
            if (messages == null)
            {
                return;
            }

            // The collection is stored as given; later changes by the caller show through here.
            this.Messages = messages;
        }
    }
}
