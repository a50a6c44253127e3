/*
 * Declares CallerArgumentExpressionAttribute as internal. On a parameter, it names another
 * parameter whose call-site source text the compiler passes as this argument.
 */
namespace System.Runtime.CompilerServices {
    using System;

    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
    internal sealed class CallerArgumentExpressionAttribute : Attribute {
        public CallerArgumentExpressionAttribute(string parameterName) {
           ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
