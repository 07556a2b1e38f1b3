/*
 * Declares a single Free method for views to implement.
 */
namespace Thorlabs.PMGUI.Devices.Views
{
    public interface ICleanControl
    {
        #region Public Methods

        void Free();

        #endregion Public Methods
    }
}
