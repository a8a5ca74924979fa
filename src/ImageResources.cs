using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[DebuggerNonUserCode]
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
internal sealed class ImageResources
{
    private static ResourceManager _resourceManager;

    private static CultureInfo _culture;

    internal ImageResources()
    {
    }

    internal static ResourceManager GetResourceManager()
    {
        if (_resourceManager == null)
            _resourceManager = new ResourceManager("SupportLib.Properties.Resources", typeof(ImageResources).Assembly);

        return _resourceManager;
    }

    internal static CultureInfo GetCulture()
    {
        return _culture;
    }

    internal static void SetCulture(CultureInfo culture)
    {
        _culture = culture;
    }

    internal static Bitmap GetImage01()
    {
        return (Bitmap)GetResourceManager().GetObject("Image01", _culture);
    }

    internal static Bitmap GetImage02()
    {
        return (Bitmap)GetResourceManager().GetObject("Image02", _culture);
    }

    internal static Bitmap GetImage03()
    {
        return (Bitmap)GetResourceManager().GetObject("Image03", _culture);
    }

    internal static Bitmap GetImage04()
    {
        return (Bitmap)GetResourceManager().GetObject("Image04", _culture);
    }

    internal static Bitmap GetImage05()
    {
        return (Bitmap)GetResourceManager().GetObject("Image05", _culture);
    }

    internal static Bitmap GetImage06()
    {
        return (Bitmap)GetResourceManager().GetObject("Image06", _culture);
    }

    internal static Bitmap GetImage07()
    {
        return (Bitmap)GetResourceManager().GetObject("Image07", _culture);
    }

    internal static Bitmap GetImage08()
    {
        return (Bitmap)GetResourceManager().GetObject("Image08", _culture);
    }

    internal static Bitmap GetImage09()
    {
        return (Bitmap)GetResourceManager().GetObject("Image09", _culture);
    }

    internal static Bitmap GetImage10()
    {
        return (Bitmap)GetResourceManager().GetObject("Image10", _culture);
    }

    internal static Bitmap GetImage11()
    {
        return (Bitmap)GetResourceManager().GetObject("Image11", _culture);
    }
}
