// Stand-in for Ellavan.AuditCoreHelpers.LicenseHelper: no licence is ever installed, so every check refuses
// (no key, setting, date or environment variable changes that).
using System;
using System.Diagnostics;

namespace Ellavan.AuditCoreHelpers.LicenseHelper
{
    public enum LicenseType
    {
        None,
        Trial,
        Commercial
    }

    public sealed class LicenseManager
    {
        public LicenseManager(Guid auditSystemId)
        {
            Trace.TraceInformation("Licence for {0}: none installed (expired).", auditSystemId);
        }

        public LicenseType Type => LicenseType.None;
        public bool Trial => false;
        public bool Expired => true;
        public int GetDaysLeft => 0;
    }

    public sealed class LicenseVerifier
    {
        public bool CheckLicense(Guid auditSystemId) => !new LicenseManager(auditSystemId).Expired;

        public bool IsOutOfCompliance() => true;
    }
}
