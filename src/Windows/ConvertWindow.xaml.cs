using System.Windows;

namespace DORVOLOR
{
    public partial class ConvertWindow : Window
    {
        public ConvertWindow()
        {
        }
    }
}
