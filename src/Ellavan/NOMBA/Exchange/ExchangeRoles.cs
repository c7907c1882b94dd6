/*
 * Server roles as bit flags, combined by bitwise OR into one value; NoneRole, zero, means no role.
 */
using System;

namespace Ellavan.NOMBA.Exchange
{
    [Flags]
    public enum ExchangeRoles
    {
        NoneRole = 0,
        MailboxRole = 2,
        ClientAccessRole = 4,
        UnifiedMessagingRole = 16,
        HubTransportRole = 32,
        EdgeTransportRole = 64,
        Exchange2013ClientAccessRole = 16385
    }
}
