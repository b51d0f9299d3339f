/*
 * Declares, under a fixed COM interface GUID, one method that takes a form caption and an XML
 * configuration file path.
 */
using System.Runtime.InteropServices;

namespace calravia.BravaZa
{
    #region IBravaZa interface

    [Guid("832123AE-4BF5-4c65-BF6D-FFF0FC0E888B")]
    public interface IBravaZa
    {
        void RunEmbedded(string formCaption, string xmlCfgFilePath);
    }

    #endregion
}
