/*
 * Keeps a single WizardParameter, built by the static constructor before first use, and
 * GetInstance hands every caller that same object.
 */
namespace calravia.BravaZa.parameters
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    class WizardParametersManager
    {
        private static WizardParameter _params = null;

        static WizardParametersManager()
        {
            _params = new WizardParameter();
        }

        public static WizardParameter GetInstance()
        {
                return _params;
        }

        internal static void DisposeInstance()
        {
        }
    }
}
