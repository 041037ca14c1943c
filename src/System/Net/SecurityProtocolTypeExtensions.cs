namespace System.Net
{
    /// <summary>
    /// Named constants for SecurityProtocolType members. SystemDefault is the enum's default value.
    /// </summary>
    public static class SecurityProtocolTypeExtensions
    {
        public const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;
        public const SecurityProtocolType Tls11 = SecurityProtocolType.Tls11;
        public const SecurityProtocolType SystemDefault = default(SecurityProtocolType);
    }
}
