// Stand-in for Chiron.Design's window chrome: keeps a window that draws into its own title bar
// reachable, its 46-pixel title strip on a screen.
using Avalonia;
using Avalonia.Controls;

namespace Chiron.Design;

public static class WindowChrome
{
    private const double TitleStripHeight = 46;

    /// <summary>Whenever the window opens or moves with its title strip outside every screen's
    /// working area, moves it back into the working area of the nearest screen.</summary>
    public static void KeepChromeReachable(Window window)
    {
        window.Opened += (_, _) => Reach(window);
        window.PositionChanged += (_, _) => Reach(window);
    }

    private static void Reach(Window window)
    {
        var strip = new PixelRect(window.Position,
            PixelSize.FromSize(new Size(window.Bounds.Width, TitleStripHeight), window.DesktopScaling));
        if (window.Screens.All.Any(s => s.WorkingArea.Contains(strip))) return;

        var centre = strip.Center;
        var screen = window.Screens.All.MinBy(s => Distance(s.WorkingArea, centre));
        if (screen is null) return;

        var area = screen.WorkingArea;
        var target = new PixelPoint(
            Math.Max(area.X, Math.Min(strip.X, area.Right - strip.Width)),
            Math.Max(area.Y, Math.Min(strip.Y, area.Bottom - strip.Height)));
        if (target != window.Position) window.Position = target;
    }

    private static long Distance(PixelRect area, PixelPoint point)
    {
        long dx = Math.Max(0, Math.Max(area.X - point.X, point.X - area.Right));
        long dy = Math.Max(0, Math.Max(area.Y - point.Y, point.Y - area.Bottom));
        return dx * dx + dy * dy;
    }
}
