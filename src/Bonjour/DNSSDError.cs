/*
 * Lists the status codes that Bonjour service calls report, typed so they can cross the COM
 * boundary. Zero means success, and every failure is a negative number, counting down one at a
 * time from -65537.
 */
using System;
using System.Runtime.InteropServices;

namespace Bonjour
{
    /// <summary>
    /// TypeIdentifier together with Guid lets the runtime treat this enum as the same type as
    /// copies with the same identifier embedded in other assemblies.
    /// </summary>
    [TypeIdentifier("18fbed6d-f2b7-4ec8-a4a4-46282e635308", "Bonjour.DNSSDError")]
    [Guid("3B0059E7-5297-4301-9AAB-1522F31EC8A7")]
    public enum DNSSDError
    {
        kDNSSDError_NoError = 0,
        kDNSSDError_Unknown = -65537,
        kDNSSDError_NoSuchName = -65538,
        kDNSSDError_NoMemory = -65539,
        kDNSSDError_BadParam = -65540,
        kDNSSDError_BadReference = -65541,
        kDNSSDError_BadState = -65542,
        kDNSSDError_BadFlags = -65543,
        kDNSSDError_Unsupported = -65544,
        kDNSSDError_NotInitialized = -65545,
        /// <summary>
        /// The numbering skips -65546, so receiving that value casts to an unnamed DNSSDError.
        /// </summary>
        kDNSSDError_AlreadyRegistered = -65547,
        kDNSSDError_NameConflict = -65548,
        kDNSSDError_Invalid = -65549,
        kDNSSDError_Firewall = -65550,
        kDNSSDError_Incompatible = -65551,
        kDNSSDError_BadInterfaceIndex = -65552,
        kDNSSDError_Refused = -65553,
        kDNSSDError_NoSuchRecord = -65554,
        kDNSSDError_NoAuth = -65555,
        kDNSSDError_NoSuchKey = -65556,
        kDNSSDError_NATTraversal = -65557,
        kDNSSDError_DoubleNAT = -65558,
        kDNSSDError_BadTime = -65559,
        kDNSSDError_BadSig = -65560,
        kDNSSDError_BadKey = -65561,
        kDNSSDError_Transient = -65562,
        kDNSSDError_ServiceNotRunning = -65563,
        kDNSSDError_NATPortMappingUnsupported = -65564,
        kDNSSDError_NATPortMappingDisabled = -65565,
        kDNSSDError_NoRouter = -65566,
        kDNSSDError_PollingMode = -65567
    }

}
