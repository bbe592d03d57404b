using System.Windows;

namespace DORVOLOR
{
    public partial class Cupping : Window
    {
        public Cupping()
        {
        }
    }
}
