namespace Quatarex
{
    public partial class App : System.Windows.Application
    {
    }

}
