using System.Windows;

namespace DORVOLOR
{
    public partial class CoffeeFlavorWheel : Window
    {
        public CoffeeFlavorWheel()
        {
        }
    }
}
