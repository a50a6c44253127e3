/*
 * Immutable pair of a key and an error message, passed in to create a RequiredElementTypeSet;
 * neither value is checked.
 */
using System;

namespace ElvaVio.Reporting.DataAdapter
{
    public sealed class RequiredElementTypeSetInfo
    {
        public RequiredElementTypeSetInfo(Guid key, string errorMessage)
        {
            this.Key = key;
            this.ErrorMessage = errorMessage;
        }

        public Guid Key { get; }

        public string ErrorMessage { get; }
    }
}
