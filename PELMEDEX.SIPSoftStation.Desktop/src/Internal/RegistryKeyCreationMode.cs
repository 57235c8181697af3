namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>Whether a write to a station's values may create the station's key.</summary>
    public enum RegistryKeyCreationMode
    {
        /// <summary>Writes only when the station's key exists already.</summary>
        OpenIfExists,

        /// <summary>Creates the station's key when it is missing.</summary>
        CreateNewIfNotFound,
    }
}
