using System.Runtime.Serialization;

namespace ServiceClient.WAFService
{
    /// <summary>
    /// Proxy the clients use to reach the maker's web services.
    /// </summary>
    [DataContract(Namespace = "http://www.novapdf.com/WAFService")]
    public class ProxyData
    {
        [DataMember]
        public bool UseProxy { get; set; }

        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public bool RequireAuthentication { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }
    }

    /// <summary>
    /// Old and new administrator password (SHA1 hashes).
    /// </summary>
    [DataContract(Namespace = "http://www.novapdf.com/WAFService")]
    public class PasswordPair
    {
        [DataMember]
        public string OldPassword { get; set; }

        [DataMember]
        public string NewPassword { get; set; }
    }

    /// <summary>
    /// Who owns a licence: the user or the system.
    /// </summary>
    [DataContract(Namespace = "http://www.novapdf.com/WAFService")]
    public enum OwnerType
    {
        [EnumMember]
        user,
        [EnumMember]
        system
    }

    /// <summary>
    /// Start dates the service keeps.
    /// </summary>
    [DataContract(Namespace = "http://www.novapdf.com/WAFService")]
    public enum StartDateType
    {
        [EnumMember]
        ManualActivation,
        [EnumMember]
        RequestManualActivation
    }
}
