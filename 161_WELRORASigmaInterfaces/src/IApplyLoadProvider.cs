namespace WELRORA.SigmaInterfaces
{
    using System.Windows;

    ///<summary>Providers of this interface are able to Load and Unload wafers.</summary>
    public interface IApplyLoadProvider
    {
        /// <summary>When the user changes the ApplyLoadProvider, this method will be called. The provider has then to reestablish the map that contains all moves necessary to Load and Unload a wafer.</summary>
        void RenewDefinition();

        /// <summary>
        /// Load and Unload take no arguments. They depend on RenewDefinition having rebuilt the
        /// move map after a provider change.
        /// </summary>
        void Load();

        void Unload();

        UIElement GetUIElementApplyLoadParameters();

        string Description { get; }

    }
}
