/*
 * Stores a value of any type behind a non-generic base, so cells of different types can share one
 * collection, and reads it back by casting.
 */
namespace ElvaVio.OfficeConnect.Locations.Spreadsheet
{
  using System.Diagnostics;

  [DebuggerDisplay("{value}")]
  public class CellValue<T> : CellValue
  {
    private readonly T value;

    public CellValue(T value)
    {
      this.value = value;
    }

    protected internal override object InternalValue => this.value;
  }

  public abstract class CellValue
  {
    public T GetValue<T>()
    {
      // Unboxing needs the exact stored type, so a boxed int read as long throws.
      return (T) this.InternalValue;
    }

    protected internal abstract object InternalValue { get; }
  }
}
