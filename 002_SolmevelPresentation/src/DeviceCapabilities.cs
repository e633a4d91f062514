/*
 * Reads screen metrics through GDI and converts between points, pixels and inches with them. The
 * device context is one for the whole screen, obtained once when Screen is first used. Each
 * property queries the device again, so values are read fresh on every access. The safe handle
 * releases the context through its ReleaseHandle override.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Remoting;
using System.Runtime.Versioning;

namespace Solmevel.Presentation {

public static class DeviceCapabilities {
/// <summary>
/// The numbers are GetDeviceCaps index values and are passed straight through as its second
/// argument.
/// </summary>
enum Capability {
DRIVERVERSION = 0,
TECHNOLOGY = 2,
HORZSIZE = 4,
VERTSIZE = 6,
HORZRES = 8,
VERTRES = 10,
BITSPIXEL = 12,
PLANES = 14,
NUMBRUSHES = 16,
NUMPENS = 18,
NUMMARKERS = 20,
NUMFONTS = 22,
NUMCOLORS = 24,
PDEVICESIZE = 26,
CURVECAPS = 28,
LINECAPS = 30,
POLYGONALCAPS = 32,
TEXTCAPS = 34,
CLIPCAPS = 36,
RASTERCAPS = 38,
ASPECTX = 40,
ASPECTY = 42,
ASPECTXY = 44,
LOGPIXELSX =	 88,
LOGPIXELSY =	 90,
SIZEPALETTE = 104,
NUMRESERVED = 106,
COLORRES = 108,
PHYSICALWIDTH = 110,
PHYSICALHEIGHT = 111,
PHYSICALOFFSETX = 112,
PHYSICALOFFSETY = 113,
SCALINGFACTORX = 114,
SCALINGFACTORY = 115,
VREFRESH = 116,
DESKTOPVERTRES = 117,
DESKTOPHORZRES = 118,
BLTALIGNMENT = 119,
SHADEBLENDCAPS = 120,
COLORMGMTCAPS = 121
}//Capability

public static class Screen {
private class DisplayDeviceContextSafeHandle: SafeHandleZeroOrMinusOneIsInvalid {
/// <summary>
/// true marks the handle as owned, so ReleaseHandle runs when it is disposed or finalized.
/// </summary>
public DisplayDeviceContextSafeHandle() : base(true) { }

[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
protected override bool ReleaseHandle() {
if (!IsInvalid) ReleaseDC(IntPtr.Zero, handle);
return true;
}//ReleaseHandle

[DllImport("user32.dll")]
private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDc);
}//DisplayDeviceContextSafeHandle

[DllImport("user32.dll")]
private static extern DisplayDeviceContextSafeHandle GetDC(IntPtr hWnd);
[DllImport("gdi32.dll")]
private static extern int GetDeviceCaps(DisplayDeviceContextSafeHandle hDc, Capability cap);

static private DisplayDeviceContextSafeHandle Handle;
static Screen() { Handle = GetDC(IntPtr.Zero); }

public static int LogicalDpiX { get{return GetDeviceCaps(Handle, Capability.LOGPIXELSX);}}
public static int LogicalDpiY { get{return GetDeviceCaps(Handle, Capability.LOGPIXELSY);}}

public static int PhysicalHeight { get{return GetDeviceCaps(Handle, Capability.VERTSIZE);}}
public static int PhysicalWidth { get{return GetDeviceCaps(Handle, Capability.HORZSIZE);}}

public static int PixelHeight { get{return GetDeviceCaps(Handle, Capability.VERTRES);}}
public static int PixelWidth { get{return GetDeviceCaps(Handle, Capability.HORZRES);}}

/// <summary>
/// HORZSIZE is in millimetres, so pixels times 25.4 over millimetres gives dots per inch. For
/// example, 1920 pixels over 508 mm gives 96. A zero size gives infinity rather than throwing,
/// since the division is in double.
/// </summary>
public static double PhysicalDpiX { get { return PixelWidth * 25.4 / PhysicalWidth; }}
public static double PhysicalDpiY { get { return PixelHeight * 25.4 / PhysicalHeight; }}

/// <summary>
/// 96 units make one inch. For example, 12 points at 144 dpi gives 18 pixels, and the cast
/// truncates toward zero.
/// </summary>
public static int PointToPixel(double point, double dpi) => (int)(point * dpi / 96);
public static int PointToPixelX(double point) => PointToPixel(point, LogicalDpiX);
public static int PointToPixelY(double point) => PointToPixel(point, LogicalDpiY);
/// <summary>
/// For example, 150 pixels at 120 dpi gives 120 points.
/// </summary>
public static double PixelToPoint(int pixel, double dpi) => pixel * 96 / dpi;
public static double PixelToPointX(int pixel) => PixelToPoint(pixel, LogicalDpiX);
public static double PixelToPointY(int pixel) => PixelToPoint(pixel, LogicalDpiY);
/// <summary>
/// Inches become pixels at the physical dpi, truncated, and then points at the logical dpi. For
/// example, 1 inch at physical 96 and logical 120 gives 96 pixels, then 76.8.
/// </summary>
public static double InchToPointX(double inch) => PixelToPointX((int)(inch * PhysicalDpiX));
public static double InchToPointY(double inch) => PixelToPointY((int)(inch * PhysicalDpiY));
}//Screen
}//DeviceCapabilities
}//Solmevel.Presentation
