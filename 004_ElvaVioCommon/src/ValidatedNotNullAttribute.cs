/*
 * Marker attribute for parameters, allowed once per parameter, with no state or behaviour.
 */
using System;

namespace ElvaVio.Common
{
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false)]
    sealed class ValidatedNotNullAttribute : Attribute
    {
        public ValidatedNotNullAttribute()
        {
        }
    }
}
