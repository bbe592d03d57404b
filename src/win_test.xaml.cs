/*
 * A window that only loads its XAML layout.
 */
using System.Windows;

namespace DORVOLOR
{
    public partial class win_test : Window
    {
        public win_test()
        {
            InitializeComponent();
        }
    }
}
