using DORVOLOR;
using System.Windows;
using System.Windows.Controls;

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
