/*
 * Untyped cell value base whose GetValue casts the stored object to the requested type.
 */
namespace ElvaVio.OfficeConnect.Common;

public abstract class CellValue
{
	protected internal abstract object InternalValue { get; }

	public T GetValue<T>()
	{
		return (T)InternalValue;
	}
}
