using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;

namespace PelvizaBaseControls;

/// <summary>
/// Saving a control (a chart) as a PNG image.
/// </summary>
public static class SaveTools
{
    /// <summary>Longest side of a saved image, in pixels.</summary>
    private const int MaximumImageSize = 8000;

    /// <summary>
    /// Asks for a PNG file name (suggesting fileName) and saves the control's picture there.
    /// dpi is the image resolution in dots per inch: 96 gives the size on screen, 500 about five
    /// times as many pixels per side; it is lowered so that no side exceeds MaximumImageSize.
    /// </summary>
    public static async Task ShowSaveControlDialogWindow(Control control, string fileName, int dpi)
    {
        string? path = await FileTools.ShowSaveDialogWindow("Сохранить изображение", ["png"], fileName);
        if (path == null)
            return;
        SaveControl(control, path, dpi);
    }

    private static void SaveControl(Control control, string path, int dpi)
    {
        Size size = control.Bounds.Size;
        if (size.Width < 1 || size.Height < 1)
            return;
        double scale = Math.Min(Math.Max(dpi, 1) / 96.0, MaximumImageSize / Math.Max(size.Width, size.Height));
        PixelSize pixels = new((int)Math.Ceiling(size.Width * scale), (int)Math.Ceiling(size.Height * scale));
        using RenderTargetBitmap bitmap = new(pixels, new Vector(96 * scale, 96 * scale));
        bitmap.Render(control);
        bitmap.Save(path, new PngBitmapEncoderOptions());
    }
}
