/*
 * Code-behind for five encashment popup boxes, covering bill moves, cassette closing in progress,
 * two cassette-close errors and a successful encashment. Each box only loads its XAML markup; the
 * two error boxes derive from the error base class and the rest from the plain popup base.
 */
using Dispatcher.Controls.Animations;
using Dispatcher.Controls.Buttons;
using System.Windows;

namespace Dispatcher.MessageBoxes.Encash
{
    public partial class BillsMoveInProgress : BaseEncashPopupBox
    {
        public BillsMoveInProgress()
        {
            InitializeComponent();
        }
    }

    public partial class CloseCasseteInProgress : BaseEncashPopupBox
    {
        public CloseCasseteInProgress()
        {
            InitializeComponent();
        }
    }

    public partial class CloseCassetteError : BaseEncashErrorPopupBox
    {
        public CloseCassetteError()
        {
            InitializeComponent();
        }
    }

    public partial class CloseCassetteNetworkError : BaseEncashErrorPopupBox
    {
        public CloseCassetteNetworkError()
        {
            InitializeComponent();
        }
    }

    public partial class SuccessfulEncashment : BaseEncashPopupBox
    {
        public SuccessfulEncashment()
        {
            InitializeComponent();
        }
    }
}
