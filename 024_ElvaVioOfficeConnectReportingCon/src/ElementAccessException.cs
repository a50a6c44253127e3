/*
 * Exception type derived from ProductException; its constructors pass any message and inner
 * exception straight to the base class.
 */
using ElvaVio.Common;
using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class ElementAccessException : ProductException
    {
        public ElementAccessException() { }
        public ElementAccessException(string message) : base(message) { }
        public ElementAccessException(string message, Exception inner) : base(message, inner) { }
    }
}
