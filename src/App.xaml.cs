using System.Windows;

namespace GallaRix;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
