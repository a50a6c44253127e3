using System;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Supplies the results called against the <see cref="IReportDataContext.ElementResultsCompleted"/> callback.
	/// </summary>
	public class ElementResultCompletedEventArgs : EventArgs
	{
		/// <summary>
		/// Both identities are required, but the result and exception may be null. A failed
		/// evaluation can carry no result, and a successful one carries no exception.
		/// </summary>
		public ElementResultCompletedEventArgs(
            DataInstance instance,
            Identity instanceIdentity,
			bool isDefinitiveResult,
			ReportElementResult newResult,
			bool success,
			Exception exception)
		{
			// The checks run in the reverse order of the parameters, so when both are null the
			// error names instanceIdentity.
			if (instanceIdentity == null) throw new ArgumentNullException("instanceIdentity");
			if (instance == null) throw new ArgumentNullException("instance");

            this.InstanceIdentity = instanceIdentity;
            this.Instance = instance;
			// The constructor stores the flag as passed and does not read it from
			// newResult.IsDefinitive. Callers must keep the two in agreement themselves.
			this.IsDefinitiveResult = isDefinitiveResult;
			this.NewResult = newResult;
			this.Success = success;
			// Exception has a public setter, so a handler can replace it after construction. The
			// other properties are fixed once the object is built.
			this.Exception = exception;
		}

		/// <summary>
		/// Gets a value indicating whether the operation succeeded.
		/// </summary>
		/// <value><see langword="true" /> if the operation succeeded; otherwise, <see langword="false" /></value>
		public bool Success { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the result is definitive.
		/// </summary>
		/// <value><see langword="true" /> if the result is definitive; otherwise, <see langword="false" /></value>
		/// <remarks>
		/// <para>This property reflects the <see cref="ReportElementResult.IsDefinitive">same property</see> on the
		/// <see cref="NewResult"/> property.</para>
		/// <para>If this property is <see langword="false"/>, another <see cref="IReportDataContext.ElementResultsCompleted"/>
		/// event is expected.</para>
		/// </remarks>
		public bool IsDefinitiveResult { get; private set; }

		/// <summary>
		/// Gets the <see cref="ReportElementResult"/> for new evaluation.
		/// </summary>
		/// <value>The <see cref="ReportElementResult"/> for new evaluation.</value>
		public ReportElementResult NewResult { get; private set; }

		/// <summary>
		/// Gets the identity of the <see cref="DataInstance"/> for which the result was calculated.
		/// </summary>
		/// <value>The identity of the <see cref="DataInstance"/> for which the result was calculated.</value>
		public Identity InstanceIdentity { get; private set; }

		/// <summary>
		/// Gets the <see cref="DataInstance"/> for which the result was calculated.
		/// </summary>
		/// <value>The <see cref="DataInstance"/> for which the result was calculated.</value>
		public DataInstance Instance { get; private set; }

		/// <summary>
		/// If <see cref="Success"/> is <see langword="false" />, gets the exception that was thrown while getting the result; otherwise, gets <see langword="null" />. 
		/// </summary>
		/// <value>
		/// An <see cref="Exception"/> which was thrown while getting the result, or <see langword="null" />.
		/// </value>
		public Exception Exception { get; set; }
	}
}
