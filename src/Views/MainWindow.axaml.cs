/*
 * Switches the window between a small signed-out size and a larger signed-in size, each with its
 * own minimums, following the view model's IsSignedIn. When the DataContext changes, the
 * PropertyChanged subscription moves to the new model and the current state is applied at once;
 * later IsSignedIn changes go through the same Resize.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Chiron.Design;
using Renmevia.Desktop.ViewModels;

namespace Renmevia.Desktop.Views;

public partial class MainWindow : Window
{
    private MainViewModel? model;
    /// <summary>
    /// Null until the first Resize, so the first call always applies; a repeated state is skipped
    /// so the window isn't recentred again.
    /// </summary>
    private bool? lastState;

    private static readonly Size Door = new(400, 392);
    private static readonly Size Hub = new(820, 624);

    public MainWindow()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        WindowChrome.KeepChromeReachable(this);
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (model != null)
        {
            // Detached so a replaced model can no longer resize this window.
            model.PropertyChanged -= OnModelChanged;
        }

        model = DataContext as MainViewModel;
        if (model == null)
        {
            return;
        }

        model.PropertyChanged += OnModelChanged;
        Resize(model.IsSignedIn);
    }

    private void OnModelChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainViewModel.IsSignedIn) && model != null)
        {
            Resize(model.IsSignedIn);
        }
    }

    private void Resize(bool signedIn)
    {
        if (lastState == signedIn)
        {
            return;
        }

        lastState = signedIn;
        Size target = signedIn ? Hub : Door;

        // Cleared first: while the door's minimums are still applied a hub
        // width would bracket and the size would land below the minimum.
        MinWidth = 0;
        MinHeight = 0;
        Width = target.Width;
        Height = target.Height;
        MinWidth = signedIn ? 720 : 360;
        MinHeight = signedIn ? 560 : 380;

        // Heights differ too, so a centred position has to follow the window.
        if (WindowState == WindowState.Normal)
        {
            Recentre(target);
        }
    }

    private void Recentre(Size target)
    {
        Screen? screen = Screens.ScreenFromWindow(this) ?? Screens.Primary;
        if (screen is null)
        {
            return;
        }

        PixelRect work = screen.WorkingArea;
        double scale = screen.Scaling;
        // The working area is in physical pixels, so the logical size is scaled: 820 wide at
        // scaling 1.5 becomes 1230.
        int width = (int)(target.Width * scale);
        int height = (int)(target.Height * scale);
        Position = new PixelPoint(
            work.X + (work.Width - width) / 2,
            work.Y + (work.Height - height) / 2);
    }
}
