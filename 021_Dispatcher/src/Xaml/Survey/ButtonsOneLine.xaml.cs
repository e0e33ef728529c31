/*
 * Code-behind for a XAML view; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace Dispatcher.Xaml.Survey
{
  public partial class ButtonsOneLine
  {
    public ButtonsOneLine()
    {
      InitializeComponent();
    }
  }
}
