namespace PELMEDEX.SIPSoftStation.Internal
{
    /// <summary>
    /// The program's settings in the current user's registry: root values, and values per station
    /// in a subkey named after the station. T is string or string[].
    /// </summary>
    public interface IRegistryKeyService
    {
        string GetRootValue(string name);
        void SetRootValue(string name, string value);
        T GetStationValue<T>(string station, string name) where T : class;
        T[] GetStationValues<T>(string station, params string[] names) where T : class;
        void SetStationValue<T>(string station, string name, T value, RegistryKeyCreationMode mode);
        void SetStationValues<T>(string station, string[] names, T[] values, RegistryKeyCreationMode mode);
    }
}
