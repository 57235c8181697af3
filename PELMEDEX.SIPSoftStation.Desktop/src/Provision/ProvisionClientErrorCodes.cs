namespace PELMEDEX.SIPSoftStation.Provision
{
    public enum ProvisionClientErrorCodes
    {
        Error_None,

        /// <summary>The server answered with something that is not a station configuration.</summary>
        Error_InvalidResponse,

        /// <summary>The server could not be reached or refused the request.</summary>
        Error_ServerUnavailable,
    }
}
