using System.Security;
using System.Security.Cryptography;

using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// Represents an identifier for an element in the data domain.
	/// </summary>
	/// <remarks>
	///   <para>An <see cref="EntityIdentity" /> doesn’t carry a full description of the data element
	/// (an <see cref="EntityIdentity" /> is <b>not</b> like a credit card or driver’s license that actually
	/// contains the identity information). An <see cref="EntityIdentity" /> is more like a driver’s license number:
	/// it doesn’t contain any context data but the whole program may pivot on it.</para>
	///   <para>The <see cref="EntityIdentity" /> abstract class is somewhat analogous to an interface:
	/// any third parties may derrive from it to implement their own way to identify data elements.
	/// The actual content of the class and its behavior depend completely on how such class
	/// is implemented. For example, if a class is used purely as an in-memory identifier, it doesn’t
	/// make much sense to implement serizalization for such class.</para>
	/// </remarks>
	public abstract class EntityIdentity : Identity
	{
		/// <summary>
		/// The constructor is protected, so only a derived class can create an identity. Its
		/// content, equality and serialization all come from that class.
		/// </summary>
		protected EntityIdentity() { }
	}
}
