using System.Windows;

namespace TouchScreenProfiles
{
    public partial class App : Application
    {
    }
}
