// Stand-in for DevExpress: XAML namespaces of the MVVM part, written from this program's calls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI")]
