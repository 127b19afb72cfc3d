/*
 * Names the option bits that Bonjour service calls take and report. A combined value is tested
 * with bitwise AND, for example (flags & kDNSSDFlagsShared) != 0.
 */
using System;
using System.Runtime.InteropServices;

namespace Bonjour
{
    [Guid("4085DD59-D0E1-4EFE-B6EE-DDBF7631B9C0")]
    [TypeIdentifier("18fbed6d-f2b7-4ec8-a4a4-46282e635308", "Bonjour.DNSSDFlags")]
    public enum DNSSDFlags
    {
        /// <summary>
        /// Values are single bits, so they can be combined with bitwise OR.
        /// </summary>
        kDNSSDFlagsMoreComing = 1,
        /// <summary>
        /// The value 2 has no member here, so bit 1 of a combined value has no name.
        /// </summary>
        kDNSSDFlagsDefault = 4,
        kDNSSDFlagsNoAutoRename = 8,
        kDNSSDFlagsShared = 16,
        kDNSSDFlagsUnique = 32,
        kDNSSDFlagsBrowseDomains = 64,
        kDNSSDFlagsRegistrationDomains = 128,
        kDNSSDFlagsLongLivedQuery = 256,
        kDNSSDFlagsAllowRemoteQuery = 512,
        kDNSSDFlagsForceMulticast = 1024,
        kDNSSDFlagsForce = 2048,
        kDNSSDFlagsReturnIntermediates = 4096,
        kDNSSDFlagsNonBrowsable = 8192
    }

}
