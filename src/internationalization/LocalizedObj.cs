using System.Runtime.InteropServices;

namespace calravia.BravaZa.internationalization
{
    /// <summary>
    /// Hidden from COM, unlike IBravaZa.
    /// </summary>
    [ComVisible(false)]
    public interface LocalizedObj
    {
        void Localize();
    }
}
