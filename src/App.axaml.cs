/*
 * Loads the XAML, then on a classic desktop lifetime shows MainWindow over one new MainViewModel.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Renmevia.Desktop.ViewModels;
using Renmevia.Desktop.Views;

namespace Renmevia.Desktop;

public partial class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var model = new MainViewModel();
            desktop.MainWindow = new MainWindow { DataContext = model };
            // The model is disposed on Exit, so its lifetime ends with the application's; other
            // lifetimes create no model.
            desktop.Exit += (_, _) => model.Dispose();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
