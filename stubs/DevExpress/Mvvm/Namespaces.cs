// Stand-in for DevExpress (MVVM framework): the program imports these namespaces but calls nothing in them.
namespace DevExpress.Mvvm.POCO
{
    internal static class NamespaceMarker { }
}

namespace DevExpress.Mvvm.Native
{
    internal static class NamespaceMarker { }
}
