// Stand-in for ServiceClient.WAFService, the WCF proxy of the WAF service (the printer driver's
// profile database service): its contract and data contracts as 008 calls them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ServiceClient.WAFService
{
    [DataContract]
    public class Preset
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public Guid TypeGuid { get; set; }
        [DataMember] public string Data { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public Guid Owner { get; set; }
        [DataMember] public DateTime LastSave { get; set; }
        [DataMember] public bool IsDefault { get; set; }
        [DataMember] public bool IsPrivate { get; set; }
        [DataMember] public bool IsProfile { get; set; }
        [DataMember] public bool IsTemporary { get; set; }
        [DataMember] public bool IsVendor { get; set; }
    }

    [DataContract]
    public class Link
    {
        [DataMember] public Guid LinkId { get; set; }
        [DataMember] public Guid ParentId { get; set; }
        [DataMember] public Guid ChildId { get; set; }
        [DataMember] public Guid ParentLinkId { get; set; }
        [DataMember] public Guid Context { get; set; }
        [DataMember] public string Semantic { get; set; }
    }

    [DataContract]
    public class User
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Domain { get; set; }
        [DataMember] public string Name { get; set; }
    }

    [DataContract]
    public class PresetTreeData
    {
        [DataMember] public Collection<Preset> Presets { get; set; }
        [DataMember] public Collection<Link> Links { get; set; }
        [DataMember] public User User { get; set; }
    }

    [DataContract]
    public class PresetsByUserRequest
    {
        [DataMember] public Guid ComponentId { get; set; }
        [DataMember] public User User { get; set; }
    }

    [DataContract]
    public class PasswordPair
    {
        [DataMember] public string OldPassword { get; set; }
        [DataMember] public string NewPassword { get; set; }
    }

    [DataContract]
    public class GuidPath
    {
        [DataMember] public Collection<Guid> Guids { get; set; }
    }

    [DataContract]
    public class SpecialOpInput
    {
        [DataMember] public string OperationName { get; set; }
        [DataMember] public string OperationParameters { get; set; }
    }

    /// <summary>The machines a licence is activated on, as the service's store keeps them.</summary>
    [DataContract]
    public class Licences
    {
        [DataMember] public Collection<string> Machines { get; set; }
    }

    [ServiceContract]
    public interface WAFServiceContract
    {
        [OperationContract] Preset GetPreset(Guid id, string oemId);
        [OperationContract] PresetTreeData LoadPresetTree(Guid id, string oemId);
        [OperationContract] void SavePresetTree(PresetTreeData tree, string oemId);
        [OperationContract] void SaveCompletePresetTree(PresetTreeData tree, string oemId);
        [OperationContract] Collection<Preset> GetPresetsByComponent(PresetsByUserRequest request, string oemId, bool considerVendorDefinedPresets, string language, bool vendorMode);
        [OperationContract] Preset GetContextualPreset(GuidPath path, string oemId);
        [OperationContract] Preset GetDefaultPresetByTypeGuid(Guid typeGuid, string oemId);
        [OperationContract] bool CheckDefaultPreset(Guid typeGuid, string oemId);
        [OperationContract] Collection<Link> GetPresetLinksByChild(Guid childId, string oemId);
        [OperationContract] bool CheckForPublicParent(Guid childId, string oemId);
        [OperationContract] void RemovePreset(Link replacement, string oemId);
        [OperationContract] void RemovePresetNoReplacement(Guid id, string oemId);
        [OperationContract] void CompilePreset(Guid id, string oemId);
        [OperationContract] Collection<Preset> GetAllPublicProfiles(string oemId);
        [OperationContract] Collection<Preset> GetAllChildren(Guid parentId, string oemId);
        [OperationContract] long GetLastSaveDate(Guid id, string oemId);
        [OperationContract] void UpdateLinksModifiedPresets(Dictionary<Guid, Guid> modifiedPresets, string oemId);
        [OperationContract] void ExecuteSpecialOp(SpecialOpInput input);
        [OperationContract] string GetActiveProfile(string printerName, string oemId);
        [OperationContract] Collection<string> GetPrintersForActiveProfile(string profileId, string oemId);
        [OperationContract] void UpdatePrintersActiveProfile(Collection<string> printers, string profileId, string oemId);
        [OperationContract] string GetDBVersion(string oemId);
        [OperationContract] bool CheckAdminPassword(string passwordHash, string oemId);
        [OperationContract] string GetAdminPassword(string oemId);
        [OperationContract] string SetAdminPassword(PasswordPair passwords, string oemId);
        [OperationContract] void ResetDefaults(User user, string oemId);
        [OperationContract] void ResetFactory(string oemId);
        [OperationContract] Collection<User> GetAllUsers(string path);
        [OperationContract] Collection<Preset> GetAllPublicProfilesCustomPath(string path);
        [OperationContract] Collection<Preset> GetAllPublicPresetsCustomPath(string path);
        [OperationContract] Collection<Preset> GetAllPrivatePresetsCustomPath(string path, Guid userId);
        [OperationContract] PresetTreeData LoadPresetTreeCustomPath(Guid id, string path);
        [OperationContract] void SavePresetTreeCustomPath(PresetTreeData tree, string path);
        [OperationContract] User GetUserCustomPath(Guid userId, string path);
        [OperationContract] long GetLastSaveDateCustomPath(Guid id, string path);
        [OperationContract] void ResetFactoryCustomPath(string path);
        [OperationContract] void RemoveLicensingDataCustomPath(string path);
        [OperationContract] Licences GetLicensedMachines(string oemId);
        [OperationContract] void AddDefaultLicenseData(string oemId);
    }
}
