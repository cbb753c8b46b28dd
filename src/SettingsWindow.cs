/*
 * Lets the user pick one of four named logon environments and edit the company id. Picking an
 * entry at once stores the matching domain on the application's shared EndpointManager. The
 * company id reaches the application settings only when OK is clicked. The company id box is
 * filled from those settings once the window has loaded.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ZalsaTor.Services;

namespace ZalsaTor
{
    [ExcludeFromCodeCoverage]
    public partial class SettingsWindow : Window
    {
        private readonly EndpointManager endpointManager;

        public SettingsWindow()
        {
            InitializeComponent();
            // These four labels must match the case labels in the selection handler; a label that
            // matches none falls to the default and saves Live.
            ComboBoxLogonAddress.Items.Add("Live");
            ComboBoxLogonAddress.Items.Add("UAT");
            ComboBoxLogonAddress.Items.Add("Gold");
            ComboBoxLogonAddress.Items.Add("Hoplon");
            endpointManager = ((App)Application.Current).EndpointManager;
            // Selecting the saved domain's entry (Live when none is saved) fires SelectionChanged,
            // which saves that same domain again, so opening this window keeps the prior choice.
            ComboBoxLogonAddress.SelectedItem = endpointManager?.SavedDomain?.Description ?? "Live";
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.CompanyId = TextBoxCompanyId.Text;
            // Save persists the settings, so closing the window any other way leaves an edited
            // company id unsaved.
            Properties.Settings.Default.Save();
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TextBoxCompanyId.Text = Properties.Settings.Default.CompanyId;
        }

        private void ComboBoxLogonAddress_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            switch (ComboBoxLogonAddress.SelectedValue as string)
            {
                case "Live":
                    endpointManager.SavedDomain = new Models.DomainInfo { Domain = "contact.example", Description = "Live" };
                    break;
                case "UAT":
                    endpointManager.SavedDomain = new Models.DomainInfo { Domain = "uatcontact.example", Description = "UAT" };
                    break;
                case "Gold":
                    endpointManager.SavedDomain = new Models.DomainInfo { Domain = "gold.eng.example", Description = "Gold" };
                    break;
                case "Hoplon":
                    endpointManager.SavedDomain = new Models.DomainInfo { Domain = "hoplon.eng.example", Description = "Hoplon" };
                    break;
                // A null selection, or any text that matches no case, falls back to the Live
                // domain.
                default:
                    endpointManager.SavedDomain = new Models.DomainInfo { Domain = "contact.example", Description = "Live" };
                    break;
            }
        }
    }
}
