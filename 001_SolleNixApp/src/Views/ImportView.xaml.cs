/*
 * Code-behind for the import view. A button opens a file picker for SQL CE .sdf databases,
 * starting in the user's Documents folder.
 */
using Microsoft.Win32;
using SolleNix.App.Views;
using SolleNix.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SolleNix.App.Views;

public partial class ImportView : UserControl
{
    public ImportView()
    {
        InitializeComponent();
    }

    private void SelectSdf_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog
        {
            Title = "Vyberte databázi ze Správy hesel SIM",
            Filter = "SQL CE databáze (*.sdf)|*.sdf|Všechny soubory (*.*)|*.*",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
        };

        // The path is passed on only if the user confirmed and the DataContext is an
        // ImportViewModel.
        if (dialog.ShowDialog() == true && DataContext is ImportViewModel vm)
        {
            vm.SelectedFilePath = dialog.FileName;
        }
    }
}
