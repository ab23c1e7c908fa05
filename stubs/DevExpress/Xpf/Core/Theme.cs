// Stand-in for DevExpress WPF core (themes), written from this program's calls.
namespace DevExpress.Xpf.Core
{
    /// <summary>A theme known by its name, which ThemeManager.ApplicationThemeName takes.</summary>
    public class Theme
    {
        public static readonly Theme Office2013 = new Theme("Office2013");
        public static readonly Theme Office2013LightGray = new Theme("Office2013LightGray");
        public static readonly Theme Office2013DarkGray = new Theme("Office2013DarkGray");

        public Theme(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
