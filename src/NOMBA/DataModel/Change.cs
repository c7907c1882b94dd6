/*
 * Holds the data model for one recorded change. Change carries object, action, server and text
 * fields, lazily created lists of ChangeDetail and ChangeObjectProperty entries, and one Subject
 * created along with it. Subject records who made the change, when, and from which server, and
 * ChangeDetail keeps a field's previous and current values. Subject and NetworkInfo define value
 * equality with matching hash codes, comparing their strings case-insensitively. List getters
 * return the stored lists themselves, so callers fill them in place, and none of these lists has a
 * setter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EllaVanLib.NOMBA;
using System.Xml.Serialization;

namespace NOMBA.DataModel
{
    /// <summary>
    /// Equality uses only initiator, timestamp and originating server; sequence number, correlation
    /// ID and network entries do not affect Equals or GetHashCode.
    /// </summary>
    [Serializable]
    public sealed class Subject
    {
        private List<NetworkInfo> networkInfo;
        private DateTime timestamp;
        private long sequenceNumber;
        private Guid correlationId;

        public Subject()
        {
        }

        /// <summary>
        /// Starts empty rather than null, and SetInitiator turns null into a resource default, so
        /// IsSameAs and GetHashCode can call methods on it without meeting null.
        /// </summary>
        private string initiator = string.Empty;

        public string GetInitiator()
        {
            return initiator;
        }

        public void SetInitiator(string value)
        {
            // A null value becomes the same resource text that CreateDefault sets and
            // HasDefaultInitiator tests for, so a null initiator later reads as the default.
            initiator = value ?? ResourceStrings.GetString(884598225);
        }

        public DateTime GetTimestamp()
        {
            return timestamp;
        }

        public void SetTimestamp(DateTime value)
        {
            timestamp = value;
        }

        private string originatingServer = string.Empty;

        public string GetOriginatingServer()
        {
            return originatingServer;
        }

        public void SetOriginatingServer(string value)
        {
            // As with the initiator, null becomes a resource default, here the same text that
            // NetworkInfo.CreateDefault uses as a name.
            originatingServer = value ?? ResourceStrings.GetString(884598211);
        }

        public long GetSequenceNumber()
        {
            return sequenceNumber;
        }

        public void SetSequenceNumber(long value)
        {
            sequenceNumber = value;
        }

        /// <summary>
        /// Created on the first call and returned as the stored list, so entries are added through
        /// the returned reference.
        /// </summary>
        public IList<NetworkInfo> GetNetworkInfo()
        {
            if (networkInfo == null)
                networkInfo = new List<NetworkInfo>();
            return networkInfo;
        }

        public Guid GetCorrelationId()
        {
            return correlationId;
        }

        public void SetCorrelationId(Guid value)
        {
            correlationId = value;
        }

        /// <summary>
        /// Passing the resource texts through the setters gives the same result as passing null to
        /// each.
        /// </summary>
        public static Subject CreateDefault()
        {
            var subject = new Subject();
            subject.SetInitiator(ResourceStrings.GetString(884598225));
            subject.SetOriginatingServer(ResourceStrings.GetString(884598211));
            return subject;
        }

        /// <summary>
        /// Compares case-insensitively, as IsSameAs does; for example, after SetInitiator(null)
        /// this returns true.
        /// </summary>
        public bool HasDefaultInitiator()
        {
            return initiator != null && initiator.Equals(ResourceStrings.GetString(884598225), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns false for null or a non-Subject before delegating, because IsSameAs reads its
        /// argument without a null check.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Subject;

            if (other == null)
                return false;

            return IsSameAs(other);
        }

        public bool IsSameAs(Subject other)
        {
            return (GetInitiator().Equals(other.GetInitiator(), StringComparison.OrdinalIgnoreCase) && GetTimestamp() == other.GetTimestamp() && GetOriginatingServer().Equals(other.GetOriginatingServer(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Lowercasing before hashing makes, for example, "Admin" and "admin" hash alike, matching
        /// IsSameAs, which treats them as equal.
        /// </summary>
        public override int GetHashCode()
        {
            return GetInitiator().ToLower().GetHashCode() ^ GetTimestamp().GetHashCode() ^ GetOriginatingServer().ToLower().GetHashCode();
        }

        public override string ToString()
        {
            // The resource text serves as the format, with initiator, timestamp and server passed
            // as arguments 0, 1 and 2.
            return string.Format(ResourceStrings.GetString(884598238), GetInitiator(), GetTimestamp(), GetOriginatingServer());
        }

    }

    /// <summary>
    /// One named network address with the times it was first and last seen; equality uses only name
    /// and address, ignoring both times.
    /// </summary>
    [Serializable]
    public sealed class NetworkInfo
    {
        private string name;
        private string address;
        private DateTime firstSeen;
        private DateTime lastSeen;

        /// <summary>
        /// Starting both strings empty makes a fresh instance IsEmpty and keeps IsSameAs and
        /// GetHashCode, which call methods on both strings, away from null; the setters store null
        /// as given, so callers must avoid it for objects that are compared or hashed.
        /// </summary>
        public NetworkInfo()
        {
            SetName(string.Empty);
            SetAddress(string.Empty);
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string value)
        {
            name = value;
        }

        public string GetAddress()
        {
            return address;
        }

        public void SetAddress(string value)
        {
            address = value;
        }

        public DateTime GetFirstSeen()
        {
            return firstSeen;
        }

        public void SetFirstSeen(DateTime value)
        {
            firstSeen = value;
        }

        public DateTime GetLastSeen()
        {
            return lastSeen;
        }

        public void SetLastSeen(DateTime value)
        {
            lastSeen = value;
        }

        /// <summary>
        /// The name gets the same resource text that Subject uses for a missing originating server
        /// and the address stays empty, so IsEmpty returns false.
        /// </summary>
        public static NetworkInfo CreateDefault()
        {
            var info = new NetworkInfo();
            info.SetName(ResourceStrings.GetString(884598211));
            return info;
        }

        /// <summary>
        /// True only when both name and address are null or empty; a name alone makes the entry
        /// non-empty.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(GetName()) && string.IsNullOrEmpty(GetAddress());
        }

        /// <summary>
        /// Filters out null and other types first, because IsSameAs reads its argument unguarded.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as NetworkInfo;

            if (other == null)
                return false;

            return IsSameAs(other);
        }

        public bool IsSameAs(NetworkInfo other)
        {
            return GetName().Equals(other.GetName(), StringComparison.OrdinalIgnoreCase) && GetAddress().Equals(other.GetAddress(), StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Lowercased as in Subject, so the hash follows the case-insensitive IsSameAs.
            return GetName().ToLower().GetHashCode() ^ GetAddress().ToLower().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format(ResourceStrings.GetString(884598154), GetName(), GetAddress(), GetFirstSeen(), GetLastSeen());
        }
    }

    /// <summary>
    /// One audited change. Its fields start at their defaults (null strings, empty Guid, zero enum
    /// values, so logGeneration starts as Old), except the subject, which exists from construction.
    /// </summary>
    [Serializable]
    public sealed class Change : IChange
    {
        private List<ChangeDetail> changeDetails;
        private List<ChangeObjectProperty> objectProperties;
        private string title;
        private ActionType action;
        private string objectName;
        private string objectType;
        private Guid changeId;
        private EllaVanLib.NOMBA.ChangeType changeType;
        private string serverName;
        private LogGeneration logGeneration;
        private string comment;
        /// <summary>
        /// Created eagerly, with no setter to replace it, so callers fill it in through
        /// GetSubjectInfo.
        /// </summary>
        private Subject subject = new Subject();

        public Change()
        {
        }

        public Subject GetSubjectInfo()
        {
            return subject;
        }

        /// <summary>
        /// Created on the first call; later calls return the same list, which callers add details
        /// to directly.
        /// </summary>
        public List<ChangeDetail> GetChangeDetails()
        {
            if (changeDetails == null)
            {
                changeDetails = new List<ChangeDetail>();
            }

            return changeDetails;
        }

        /// <summary>
        /// Lazily created like the detail list and filled in place by callers.
        /// </summary>
        public List<ChangeObjectProperty> GetObjectProperties()
        {
            if (objectProperties == null)
            {
                objectProperties = new List<ChangeObjectProperty>();
            }

            return objectProperties;
        }

        public string GetTitle()
        {
            return title;
        }

        public void SetTitle(string value)
        {
            title = value;
        }

        public ActionType GetAction()
        {
            return action;
        }

        public void SetAction(ActionType value)
        {
            action = value;
        }

        public string GetObjectName()
        {
            return objectName;
        }

        public void SetObjectName(string value)
        {
            objectName = value;
        }

        public string GetObjectType()
        {
            return objectType;
        }

        public void SetObjectType(string value)
        {
            objectType = value;
        }

        public Guid GetChangeId()
        {
            return changeId;
        }

        public void SetChangeId(Guid value)
        {
            changeId = value;
        }

        public EllaVanLib.NOMBA.ChangeType GetChangeType()
        {
            return changeType;
        }

        public void SetChangeType(EllaVanLib.NOMBA.ChangeType value)
        {
            changeType = value;
        }

        public string GetServerName()
        {
            return serverName;
        }

        public void SetServerName(string value)
        {
            serverName = value;
        }

        public LogGeneration GetLogGeneration()
        {
            return logGeneration;
        }

        public void SetLogGeneration(LogGeneration value)
        {
            logGeneration = value;
        }

        public string GetComment()
        {
            return comment;
        }

        public void SetComment(string value)
        {
            comment = value;
        }
    }

    /// <summary>
    /// Describes one field of a change by its internal and display names, with its values before
    /// and after; the two flags start false and are set independently of the lists.
    /// </summary>
    [Serializable]
    public sealed class ChangeDetail
    {
        private string fieldName;
        private string displayName;
        private bool isChanged;
        private bool isVisible;
        private List<string> previousValues;
        private List<string> currentValues;

        /// <summary>
        /// Both value lists exist from construction and have no setters, so they are never null,
        /// are filled in place, and can hold several values on each side.
        /// </summary>
        public ChangeDetail()
        {
            previousValues = new List<string>();
            currentValues = new List<string>();
        }

        public string GetFieldName()
        {
            return fieldName;
        }

        public void SetFieldName(string value)
        {
            fieldName = value;
        }

        public string GetDisplayName()
        {
            return displayName;
        }

        public void SetDisplayName(string value)
        {
            displayName = value;
        }

        public bool GetIsChanged()
        {
            return isChanged;
        }

        public void SetIsChanged(bool value)
        {
            isChanged = value;
        }

        public List<string> GetPreviousValues()
        {
            return previousValues;
        }

        public List<string> GetCurrentValues()
        {
            return currentValues;
        }

        public bool GetIsVisible()
        {
            return isVisible;
        }

        public void SetIsVisible(bool value)
        {
            isVisible = value;
        }
    }

    /// <summary>
    /// A named property of the changed object with its values; the only constructor takes the name,
    /// which is stored as given even if null.
    /// </summary>
    [Serializable]
    public sealed class ChangeObjectProperty
    {
        private string propertyName;
        /// <summary>
        /// Initialized here, so the list exists before the constructor body runs and is filled
        /// through GetValues.
        /// </summary>
        private List<string> values = new List<string>();

        public ChangeObjectProperty(string name)
        {
            SetPropertyName(name);
        }

        public string GetPropertyName()
        {
            return propertyName;
        }

        public void SetPropertyName(string value)
        {
            propertyName = value;
        }

        public List<string> GetValues()
        {
            return values;
        }
    }
}
