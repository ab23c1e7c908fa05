// The program imports this namespace (MapCoordsStatusBarItem.cs) but uses none of its types.
namespace WELNEVEL.Commons.FontIcons.UI.Icons
{
}
