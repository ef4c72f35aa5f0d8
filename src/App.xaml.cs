using System.Windows;

namespace EncryptionTool
{
    public partial class App : Application
    {
    }
}
