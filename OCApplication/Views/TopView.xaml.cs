/*
 * Code-behind that only loads the control's XAML-defined content when the control is constructed.
 */
using System.Windows.Controls;

namespace OCApplication.Views
{
    internal partial class TopView : UserControl
    {
        public TopView()
        {
            InitializeComponent();
        }
    }
}
