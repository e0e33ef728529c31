using Dispatcher.Controls;

namespace Dispatcher.Xaml.Bratavex
{
    /// <summary>
    /// Логика взаимодействия для BratavexStart.xaml
    /// </summary>
    public partial class BratavexStart : Page
    {
        /// <summary>
        /// Page with an empty layout; the constructor only loads its XAML.
        /// </summary>
        public BratavexStart()
        {
            InitializeComponent();
        }

    }
}
