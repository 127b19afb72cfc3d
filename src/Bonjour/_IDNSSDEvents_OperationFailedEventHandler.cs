/*
 * Delegate for the operation-failed event, carrying the service as a COM interface plus its
 * DNSSDError code.
 */
using System.Runtime.InteropServices;

namespace Bonjour
{
    [TypeIdentifier("18fbed6d-f2b7-4ec8-a4a4-46282e635308", "Bonjour._IDNSSDEvents_OperationFailedEventHandler")]
    public delegate void _IDNSSDEvents_OperationFailedEventHandler([In][MarshalAs(UnmanagedType.Interface)] DNSSDService service, [In] DNSSDError error);

}
