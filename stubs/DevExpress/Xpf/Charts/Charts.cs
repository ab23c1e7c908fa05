// Stand-in for DevExpress WPF charts, written from this program's calls: the one enum a converter uses.
namespace DevExpress.Xpf.Charts
{
    public enum ChartAnimationMode { None, OnDataChanged }
}
