namespace ElvaVio.OfficeConnect.Planning.Sheets
{
    using System;

    using ElvaVio.Common;

    /// <summary>
    /// Response object used to represent the result of the async call to retrieve the formula.
    /// </summary>
    public struct FormulaAccessTaskResponse : IEquatable<FormulaAccessTaskResponse>
    {
        /// <summary>
        /// Gets the formula returned by the request.
        /// </summary>
        public string Formula { get; private set; }

        /// <summary>
        /// Gets a bool indicating if the request was canceled.
        /// </summary>
        public bool IsCanceled { get; private set; }

        /// <summary>
        /// Constructor which takes in the canceled bool but not the formula (since it doesn't exist);
        /// In this instance the formula will be null.
        /// </summary>
        /// <param name="isCanceled">Was the request canceled.</param>
        public FormulaAccessTaskResponse(bool isCanceled)
            : this(null, isCanceled)
        {
        }

        /// <summary>
        /// Constructor taking in both the formula and the isCanceled props.
        /// </summary>
        /// <param name="formula">Formula returned from service.</param>
        /// <param name="isCanceled">Did the request get canceled.</param>
        public FormulaAccessTaskResponse(string formula, bool isCanceled)
        {
            // These setters are called only from this constructor, so a response keeps its values
            // once built.
            Formula = formula;
            IsCanceled = isCanceled;
        }

        /// <summary>
        /// Test to see if the current object equals the other object passed in.
        /// Here we just make an external call to the inbuilt == override.
        /// </summary>
        /// <param name="obj">Item that we want to test for equality with the current object.</param>
        /// <returns>True if the passed in object is equals to the current object.</returns>
        public override bool Equals(object obj)
        {
            // Rejects null and boxed values of other types, so the unboxing cast below cannot
            // throw.
            if (obj == null || !(obj is FormulaAccessTaskResponse))
            {
                return false;
            }

            var other = (FormulaAccessTaskResponse)obj;

            // Delegates to == so that every equality path applies the same field comparison.
            return this == other;
        }

        /// <summary>
        /// Test to see if the current object equals the other object passed in.
        /// Here we just make an external call to the inbuilt == override.
        /// </summary>
        /// <param name="other">Item that we want to test for equality with the current object.</param>
        /// <returns>True if the passed in object is equals to the current object.</returns>
        public bool Equals(FormulaAccessTaskResponse other)
        {
            // Goes through the operator too; change the compared fields only in operator ==.
            return this == other;
        }

        /// <summary>
        /// Method to retrieve the hashcode for the current object..
        /// </summary>
        /// <returns>Int hash code for current object.</returns>
        public override int GetHashCode()
        {
            // Must hash the same two fields that == compares, so that equal responses always give
            // equal hash codes.
            return GeneralUtility.CombineHashCodes(Formula, IsCanceled);
        }

        /// <summary>
        /// Method to override the == with FormulaAccessTaskResponse class.
        /// </summary>
        /// <param name="response1">FormulaAccessTaskResponse 1.</param>
        /// <param name="response2">FormulaAccessTaskResponse 2.</param>
        /// <returns>True if the object are equal.</returns>
        public static bool operator ==(FormulaAccessTaskResponse response1, FormulaAccessTaskResponse response2)
        {
            // Strings are compared by ordinal value, so case matters, two null formulas are equal,
            // and a null formula differs from an empty one. A default instance equals new
            // FormulaAccessTaskResponse(null, false).
            return response1.Formula == response2.Formula &&
                response1.IsCanceled == response2.IsCanceled;
        }

        /// <summary>
        /// Method to override the != with FormulaAccessTaskResponse class.
        /// </summary>
        /// <param name="response1">FormulaAccessTaskResponse 1.</param>
        /// <param name="response2">FormulaAccessTaskResponse 2.</param>
        /// <returns>True if the objects are not equal.</returns>
        public static bool operator !=(FormulaAccessTaskResponse response1, FormulaAccessTaskResponse response2)
        {
            // Defined as the negation of == so that the two operators can never disagree.
            return !(response1 == response2);
        }
    }
}
