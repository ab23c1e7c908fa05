/*
 * Kinds of map service; NotTested comes first, so it is the default zero value.
 */
namespace Welnevel.Ted.Model.Enums
{
    public enum MapServiceTypeEnum
    {
        NotTested,
        Dynamic,
        Tiled,
        Feature
    }
}
