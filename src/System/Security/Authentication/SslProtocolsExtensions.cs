namespace System.Security.Authentication
{
    /// <summary>
    /// Named constants for the TLS 1.1 and 1.2 SslProtocols members.
    /// </summary>
    public static class SslProtocolsExtensions
    {
        public const SslProtocols Tls12 = SslProtocols.Tls12;
        public const SslProtocols Tls11 = SslProtocols.Tls11;
    }
}
