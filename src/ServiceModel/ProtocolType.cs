/*
 * Integer codes for transport and messaging protocols, starting at one.
 */
namespace GALBERIX.Monitoring.Utility.ServiceModel
{
    public enum ProtocolType : int
    {
        TCP = 1,
        UDP = 2,
        BasicHttpBinding = 3,
        SMS = 4,
        MSMQ = 5,
        Https = 6
    }
}
