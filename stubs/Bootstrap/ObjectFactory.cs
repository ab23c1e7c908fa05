// Stand-in for the static StructureMap.ObjectFactory of older StructureMap versions, written from
// this program's use of ObjectFactory.Container; the container is a real StructureMap 4 one.
namespace StructureMap
{
    public static class ObjectFactory
    {
        public static IContainer Container { get; } = new Container();
    }
}
