/*
 * Integer codes for hypercube element kinds: fixed kinds take negative values, while custom
 * dimensions use zero.
 */
namespace ElvaVio.Planning.Client.Hypercube
{
    internal enum HypercubeTypeId
    {
        DimensionAttribute = -12,
        LevelAttribute = -11,
        AccountAttribute = -10,
        Currency = -9,
        Version = -4,
        Time = -3,
        Account = -2,
        Level = -1,
        CustomDimension = 0
    }
}
