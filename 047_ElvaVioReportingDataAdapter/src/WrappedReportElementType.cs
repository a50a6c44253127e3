using System;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
	/// <summary>
	/// An faux variation of ReportElementType that wraps the unknown type data of the REST API.
	/// </summary>
	public class WrappedReportElementType : ReportElementType
	{
		/// <summary>
		/// Null until Resolve succeeds; every override below falls back to base or Unknown values
		/// while it is null.
		/// </summary>
		private ReportElementType wrappedType;

		/// <summary>Initializes a type with only a type id.</summary>
		/// <param name="typeIdentity">The identity of this type.</param>
		/// <param name="wrappedTypeIdentity">The identity of the unknown type to wrap.</param>
		public WrappedReportElementType(EntityIdentity typeIdentity, EntityIdentity wrappedTypeIdentity)
			: base(typeIdentity, "##NotSet##")
		{
			if (wrappedTypeIdentity == null)
			{
				throw new ArgumentNullException("wrappedTypeIdentity");
			}
			this.WrappedTypeId = wrappedTypeIdentity;
		}

		/// <summary>True if the type information was resolved to an actual element type.</summary>
		public bool IsResolved { get; private set; }

		/// <summary>The entity id of the wrapped type.</summary>
		public EntityIdentity WrappedTypeId { get; }

		/// <summary>Upgrades the type to the actual type.</summary>
		public void Resolve(ReportElementType type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			// Resolution happens once; later calls return without checking the type, even one for
			// a different id.
			if (this.wrappedType != null)
			{
				return;
			}

			// Only a type whose Id equals WrappedTypeId can resolve this wrapper.
			if (!type.Id.Equals(this.WrappedTypeId))
			{
				throw new ArgumentException(
					"The value refers to a different type than the one wrapped by this object.",
					"type");
			}

			// IsResolved is set together with the wrapped type, so it is true exactly when the
			// overrides delegate.
			this.wrappedType = type;
			this.IsResolved = true;
		}

		/// <summary>Gets the name of the type.</summary>
		public override string Name => wrappedType?.Name ?? UninitializedTypeName;

		/// <summary>Gets the display name associated with the specific label id, if one exists.</summary>
		public override string GetLabelDisplayName(int id)
		{
			// A null label name from the resolved type also falls back to the base result, not
			// only an unresolved state.
			return wrappedType?.GetLabelDisplayName(id) ?? base.GetLabelDisplayName(id);
		}

		/// <summary>Gets the identifier of the current label.</summary>
		public override string GetLabelIdentifier()
		{
			// Falls back to the base identifier both before resolution and when the resolved type
			// returns null.
			return wrappedType?.GetLabelIdentifier() ?? base.GetLabelIdentifier();
		}

		/// <inheritdoc />
		public override KnownElementType KnownElementType =>
			wrappedType?.KnownElementType ?? KnownElementType.Unknown;

		/// <inheritdoc />
		public override IEnumerable<ReportElementLabelDefinition> SupportedLabels =>
			wrappedType?.SupportedLabels ?? base.SupportedLabels;

		/// <inheritdoc />
		public override RequiredElementTypeSetInfo RequiredTypeSetInfo =>
			wrappedType?.RequiredTypeSetInfo ?? base.RequiredTypeSetInfo;

		/// <inheritdoc />
		public override int SortOrder => wrappedType?.SortOrder ?? base.SortOrder;

		/// <inheritdoc />
		public override bool IsFilterOnly => wrappedType?.IsFilterOnly ?? base.IsFilterOnly;

		/// <inheritdoc />
		public override bool IsRestricted => wrappedType?.IsRestricted ?? base.IsRestricted;

		/// <inheritdoc />
		public override bool IsRequiredToExplore =>
			wrappedType?.IsRequiredToExplore ?? base.IsRequiredToExplore;

		/// <inheritdoc />
		public override bool PreventMultiplePerCoordinate =>
			wrappedType?.PreventMultiplePerCoordinate ?? base.PreventMultiplePerCoordinate;
	}
}
