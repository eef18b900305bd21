// Stand-in for CefSharp and CefSharp.Wpf, the embedded browser (a renderer that NuGet does not
// serve here). It holds only what the launcher calls: Cef.Initialize with its settings.
namespace CefSharp
{
    public class CefSettings
    {
    }

    public static class Cef
    {
        public static void Initialize(CefSettings settings)
        {
        }
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser
    {
    }
}
