namespace Ixnetec.SignPro.Services
{
    /// <summary>
    /// Applies the settings an administrator has fixed for this installation.
    /// </summary>
    public interface IAdminConfigurationService
    {
        /// <summary>
        /// False when a configuration was found and any of it could not be applied.
        /// </summary>
        bool ApplyAdminConfiguration();
    }
}
