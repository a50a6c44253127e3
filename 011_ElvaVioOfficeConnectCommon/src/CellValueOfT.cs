// ElvaVio.OfficeConnect.Common.CellValue
using System.Diagnostics;

namespace ElvaVio.OfficeConnect.Common;

/// <summary>
/// Stores one value of type T. The base GetValue succeeds only for a type the stored object can be
/// cast to, such as T itself.
/// </summary>
[DebuggerDisplay("{value}")]
public class CellValue<T> : CellValue
{
    private readonly T value;

    protected override internal object InternalValue => value;

    public CellValue(T value)
    {
        this.value = value;
    }
}
