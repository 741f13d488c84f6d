using System.Windows;

namespace GameFirst_IV_4
{
    public partial class App : Application
    {
    }
}
