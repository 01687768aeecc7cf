/*
 * Code-behind for a WPF window that only loads its XAML-defined layout.
 */
using System.Windows;

namespace LeagueOfSinged
{
    public partial class MainProgramWindow : Window
    {
        public MainProgramWindow()
        {
            InitializeComponent();
        }
    }
}
