/*
 * Planning element identity whose IsType override always returns true, marking the identity as a
 * type.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
	public class TypeElementIdentity : PlanningElementIdentity, ITypeElementIdentity
	{
		protected override bool IsType
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The id and element type go unchanged to the base constructor.
		/// </summary>
		public TypeElementIdentity(string id, PlanningElementType planningElementType)
			: base(id, planningElementType)
		{
		}
	}
}
