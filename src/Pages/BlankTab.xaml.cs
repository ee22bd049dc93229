/*
 * A content page that only loads its compiled XAML layout and adds no logic.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxneLio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlankTab : ContentPage
    {
        public BlankTab()
        {
            InitializeComponent();
        }
    }
}
