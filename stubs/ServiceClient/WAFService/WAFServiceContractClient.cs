// Stand-in for ServiceClient.WAFService's WCF proxy: a ClientBase over the contract.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;

namespace ServiceClient.WAFService
{
    public class WAFServiceContractClient : ClientBase<WAFServiceContract>, WAFServiceContract
    {
        public WAFServiceContractClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public WAFServiceContractClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public Preset GetPreset(Guid id, string oemId) { return Channel.GetPreset(id, oemId); }
        public PresetTreeData LoadPresetTree(Guid id, string oemId) { return Channel.LoadPresetTree(id, oemId); }
        public void SavePresetTree(PresetTreeData tree, string oemId) { Channel.SavePresetTree(tree, oemId); }
        public void SaveCompletePresetTree(PresetTreeData tree, string oemId) { Channel.SaveCompletePresetTree(tree, oemId); }
        public Collection<Preset> GetPresetsByComponent(PresetsByUserRequest request, string oemId, bool considerVendorDefinedPresets, string language, bool vendorMode) { return Channel.GetPresetsByComponent(request, oemId, considerVendorDefinedPresets, language, vendorMode); }
        public Preset GetContextualPreset(GuidPath path, string oemId) { return Channel.GetContextualPreset(path, oemId); }
        public Preset GetDefaultPresetByTypeGuid(Guid typeGuid, string oemId) { return Channel.GetDefaultPresetByTypeGuid(typeGuid, oemId); }
        public bool CheckDefaultPreset(Guid typeGuid, string oemId) { return Channel.CheckDefaultPreset(typeGuid, oemId); }
        public Collection<Link> GetPresetLinksByChild(Guid childId, string oemId) { return Channel.GetPresetLinksByChild(childId, oemId); }
        public bool CheckForPublicParent(Guid childId, string oemId) { return Channel.CheckForPublicParent(childId, oemId); }
        public void RemovePreset(Link replacement, string oemId) { Channel.RemovePreset(replacement, oemId); }
        public void RemovePresetNoReplacement(Guid id, string oemId) { Channel.RemovePresetNoReplacement(id, oemId); }
        public void CompilePreset(Guid id, string oemId) { Channel.CompilePreset(id, oemId); }
        public Collection<Preset> GetAllPublicProfiles(string oemId) { return Channel.GetAllPublicProfiles(oemId); }
        public Collection<Preset> GetAllChildren(Guid parentId, string oemId) { return Channel.GetAllChildren(parentId, oemId); }
        public long GetLastSaveDate(Guid id, string oemId) { return Channel.GetLastSaveDate(id, oemId); }
        public void UpdateLinksModifiedPresets(Dictionary<Guid, Guid> modifiedPresets, string oemId) { Channel.UpdateLinksModifiedPresets(modifiedPresets, oemId); }
        public void ExecuteSpecialOp(SpecialOpInput input) { Channel.ExecuteSpecialOp(input); }
        public string GetActiveProfile(string printerName, string oemId) { return Channel.GetActiveProfile(printerName, oemId); }
        public Collection<string> GetPrintersForActiveProfile(string profileId, string oemId) { return Channel.GetPrintersForActiveProfile(profileId, oemId); }
        public void UpdatePrintersActiveProfile(Collection<string> printers, string profileId, string oemId) { Channel.UpdatePrintersActiveProfile(printers, profileId, oemId); }
        public string GetDBVersion(string oemId) { return Channel.GetDBVersion(oemId); }
        public bool CheckAdminPassword(string passwordHash, string oemId) { return Channel.CheckAdminPassword(passwordHash, oemId); }
        public string GetAdminPassword(string oemId) { return Channel.GetAdminPassword(oemId); }
        public string SetAdminPassword(PasswordPair passwords, string oemId) { return Channel.SetAdminPassword(passwords, oemId); }
        public void ResetDefaults(User user, string oemId) { Channel.ResetDefaults(user, oemId); }
        public void ResetFactory(string oemId) { Channel.ResetFactory(oemId); }
        public Collection<User> GetAllUsers(string path) { return Channel.GetAllUsers(path); }
        public Collection<Preset> GetAllPublicProfilesCustomPath(string path) { return Channel.GetAllPublicProfilesCustomPath(path); }
        public Collection<Preset> GetAllPublicPresetsCustomPath(string path) { return Channel.GetAllPublicPresetsCustomPath(path); }
        public Collection<Preset> GetAllPrivatePresetsCustomPath(string path, Guid userId) { return Channel.GetAllPrivatePresetsCustomPath(path, userId); }
        public PresetTreeData LoadPresetTreeCustomPath(Guid id, string path) { return Channel.LoadPresetTreeCustomPath(id, path); }
        public void SavePresetTreeCustomPath(PresetTreeData tree, string path) { Channel.SavePresetTreeCustomPath(tree, path); }
        public User GetUserCustomPath(Guid userId, string path) { return Channel.GetUserCustomPath(userId, path); }
        public long GetLastSaveDateCustomPath(Guid id, string path) { return Channel.GetLastSaveDateCustomPath(id, path); }
        public void ResetFactoryCustomPath(string path) { Channel.ResetFactoryCustomPath(path); }
        public void RemoveLicensingDataCustomPath(string path) { Channel.RemoveLicensingDataCustomPath(path); }
        public Licences GetLicensedMachines(string oemId) { return Channel.GetLicensedMachines(oemId); }
        public void AddDefaultLicenseData(string oemId) { Channel.AddDefaultLicenseData(oemId); }
    }
}
