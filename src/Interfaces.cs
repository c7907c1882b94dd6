/*
 * Declares a change-record contract in which each scalar field has a get and set method pair,
 * while the subject, details and properties are read-only, plus a contract that resolves one
 * string into another.
 */
using System;
using System.Collections.Generic;

public interface IChange
{
    NOMBA.DataModel.ActionType GetAction();
    void SetAction(NOMBA.DataModel.ActionType action);
    EllaVanLib.NOMBA.ChangeType GetChangeType();
    void SetChangeType(EllaVanLib.NOMBA.ChangeType changeType);
    string GetObjectName();
    void SetObjectName(string objectName);
    string GetObjectType();
    void SetObjectType(string objectType);
    string GetTitle();
    void SetTitle(string title);
    NOMBA.DataModel.Subject GetSubjectInfo();
    List<NOMBA.DataModel.ChangeDetail> GetChangeDetails();
    List<NOMBA.DataModel.ChangeObjectProperty> GetObjectProperties();
    Guid GetChangeId();
    void SetChangeId(Guid changeId);
    string GetServerName();
    void SetServerName(string serverName);
    NOMBA.LogGeneration GetLogGeneration();
    void SetLogGeneration(NOMBA.LogGeneration logGeneration);
}

internal interface ITryResolver
{
    /// <summary>
    /// Follows the Try pattern: the return value reports whether value resolved, and result is
    /// meaningful only when it returns true.
    /// </summary>
    bool TryResolve(string value, out string result);
}
