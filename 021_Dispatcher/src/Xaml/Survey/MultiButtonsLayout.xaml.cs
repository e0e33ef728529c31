/*
 * Code-behind for a XAML view; its constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dispatcher.Xaml.Survey
{
  public partial class MultiButtonsLayout
  {
    public MultiButtonsLayout()
    {
      InitializeComponent();
    }
  }
}
