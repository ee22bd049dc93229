/*
 * Code-behind for a popup page whose content comes entirely from its compiled XAML markup.
 */
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace IxneLio.Pages.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopup : PopupPage
    {
        public LoadingPopup()
        {
            // Builds the XAML-defined content; named elements stay null until this runs.
            InitializeComponent();

            
        }
    }
}
