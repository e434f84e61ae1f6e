namespace BranoMex.SDK.Ldap
{
    /// <summary>
    /// The LDAP client that LdapEventArgs reports; the SDK holds no LDAP operations of its own,
    /// only the BER values and attributes in this namespace.
    /// </summary>
    public class LdapClient
    {
    }
}
