// Small working replacement of the WAF service (the printer driver's profile database service can't
// be had): keeps each OEM id's database in <store folder>\<oemid>\<oemid>.db, and serves the
// *CustomPath operations on any such file (an export is a copy of one).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;

namespace ServiceClient.WAFService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class WafService : WAFServiceContract
    {
        private readonly string storeFolder;
        private readonly object gate = new object();

        public WafService(string storeFolder)
        {
            this.storeFolder = storeFolder;
        }

        public string StorePath(string oemId)
        {
            return System.IO.Path.Combine(storeFolder, oemId, oemId + ".db");
        }

        private T Read<T>(string path, Func<WafStore, T> query)
        {
            lock (gate)
            {
                return query(WafStore.Load(path));
            }
        }

        private void Change(string path, Action<WafStore> change)
        {
            lock (gate)
            {
                WafStore store = WafStore.Load(path);
                change(store);
                store.Save(path);
            }
        }

        #region presets and links

        public Preset GetPreset(Guid id, string oemId)
        {
            return Read(StorePath(oemId), s => s.Presets.FirstOrDefault(p => p.Id == id));
        }

        public PresetTreeData LoadPresetTree(Guid id, string oemId)
        {
            return Read(StorePath(oemId), s => LoadTree(s, id));
        }

        public PresetTreeData LoadPresetTreeCustomPath(Guid id, string path)
        {
            return Read(path, s => LoadTree(s, id));
        }

        /// <summary>NovaUtil.SerializePreset doubles the single quotes of the data it saves here.</summary>
        public void SavePresetTree(PresetTreeData tree, string oemId)
        {
            foreach (Preset preset in tree.Presets)
            {
                preset.Data = preset.Data.Replace("''", "'");
            }
            Change(StorePath(oemId), s => SaveTree(s, tree));
        }

        public void SaveCompletePresetTree(PresetTreeData tree, string oemId)
        {
            Change(StorePath(oemId), s => SaveTree(s, tree));
        }

        public void SavePresetTreeCustomPath(PresetTreeData tree, string path)
        {
            Change(path, s => SaveTree(s, tree));
        }

        public Collection<Preset> GetPresetsByComponent(PresetsByUserRequest request, string oemId, bool considerVendorDefinedPresets, string language, bool vendorMode)
        {
            return Read(StorePath(oemId), s =>
            {
                User user = FindUser(s, request.User);
                return new Collection<Preset>(s.Presets.Where(p => p.TypeGuid == request.ComponentId && !p.IsTemporary
                    && (!p.IsPrivate || (user != null && p.Owner == user.Id))
                    && (!(p.IsVendor && p.IsDefault) || considerVendorDefinedPresets || vendorMode)).ToList());
            });
        }

        /// <summary>Follows the component path from the default preset of its first component through
        /// that preset's tree; without such a branch, the default preset of the last component.</summary>
        public Preset GetContextualPreset(GuidPath path, string oemId)
        {
            return Read(StorePath(oemId), s =>
            {
                Preset root = DefaultPreset(s, path.Guids[0]);
                Preset current = root;
                Guid parentLink = Guid.Empty;
                foreach (Guid component in path.Guids.Skip(1))
                {
                    Link link = root == null ? null : s.Links.FirstOrDefault(l => l.Context == root.Id && l.ParentLinkId == parentLink
                        && s.Presets.Any(p => p.Id == l.ChildId && p.TypeGuid == component));
                    if (link == null)
                    {
                        return DefaultPreset(s, path.Guids[path.Guids.Count - 1]);
                    }
                    current = s.Presets.First(p => p.Id == link.ChildId);
                    parentLink = link.LinkId;
                }
                return current;
            });
        }

        public Preset GetDefaultPresetByTypeGuid(Guid typeGuid, string oemId)
        {
            return Read(StorePath(oemId), s => DefaultPreset(s, typeGuid));
        }

        public bool CheckDefaultPreset(Guid typeGuid, string oemId)
        {
            return Read(StorePath(oemId), s => DefaultPreset(s, typeGuid) != null);
        }

        public Collection<Link> GetPresetLinksByChild(Guid childId, string oemId)
        {
            return Read(StorePath(oemId), s => new Collection<Link>(s.Links.Where(l => l.ChildId == childId).ToList()));
        }

        public bool CheckForPublicParent(Guid childId, string oemId)
        {
            return Read(StorePath(oemId), s => s.Links.Any(l => l.ChildId == childId && s.Presets.Any(p => p.Id == l.ParentId && !p.IsPrivate)));
        }

        /// <summary>Removes replacement.ParentId; where it was linked, replacement.ChildId takes its
        /// place (with its own tree), or the link goes when the two are the same.</summary>
        public void RemovePreset(Link replacement, string oemId)
        {
            Change(StorePath(oemId), s => Remove(s, replacement.ParentId, replacement.ChildId));
        }

        public void RemovePresetNoReplacement(Guid id, string oemId)
        {
            Change(StorePath(oemId), s => Remove(s, id, id));
        }

        /// <summary>Compiling a profile produces the driver's own settings; the driver isn't here, so
        /// only the preset's presence is checked.</summary>
        public void CompilePreset(Guid id, string oemId)
        {
            if (GetPreset(id, oemId) == null)
            {
                throw new FaultException("Unknown preset " + id);
            }
        }

        public Collection<Preset> GetAllPublicProfiles(string oemId)
        {
            return GetAllPublicProfilesCustomPath(StorePath(oemId));
        }

        public Collection<Preset> GetAllChildren(Guid parentId, string oemId)
        {
            return Read(StorePath(oemId), s => new Collection<Preset>(s.Presets.Where(p => s.Links.Any(l => l.ParentId == parentId && l.ChildId == p.Id)).ToList()));
        }

        public long GetLastSaveDate(Guid id, string oemId)
        {
            return GetLastSaveDateCustomPath(id, StorePath(oemId));
        }

        public void UpdateLinksModifiedPresets(Dictionary<Guid, Guid> modifiedPresets, string oemId)
        {
            Change(StorePath(oemId), s =>
            {
                foreach (Link link in s.Links)
                {
                    link.ParentId = modifiedPresets.TryGetValue(link.ParentId, out Guid parent) ? parent : link.ParentId;
                    link.ChildId = modifiedPresets.TryGetValue(link.ChildId, out Guid child) ? child : link.ChildId;
                    link.Context = modifiedPresets.TryGetValue(link.Context, out Guid context) ? context : link.Context;
                }
            });
        }

        /// <summary>"ScaleLayout" fits a preset's layouts to its form in the driver's layout engine, a
        /// renderer that isn't here: the operation is accepted and changes nothing.</summary>
        public void ExecuteSpecialOp(SpecialOpInput input)
        {
            if (input.OperationName != "ScaleLayout")
            {
                throw new FaultException("Unknown operation " + input.OperationName);
            }
        }

        #endregion

        #region printers, admin password, reset

        public string GetActiveProfile(string printerName, string oemId)
        {
            return Read(StorePath(oemId), s => s.Printers.Where(p => p.Printer == printerName).Select(p => p.Profile).FirstOrDefault() ?? string.Empty);
        }

        /// <summary>Null when no printer uses the profile.</summary>
        public Collection<string> GetPrintersForActiveProfile(string profileId, string oemId)
        {
            List<string> printers = Read(StorePath(oemId), s => s.Printers.Where(p => string.Equals(p.Profile, profileId, StringComparison.OrdinalIgnoreCase)).Select(p => p.Printer).ToList());
            return printers.Count == 0 ? null : new Collection<string>(printers);
        }

        /// <summary>A null profile takes the printers' active profile away.</summary>
        public void UpdatePrintersActiveProfile(Collection<string> printers, string profileId, string oemId)
        {
            Change(StorePath(oemId), s =>
            {
                s.Printers.RemoveAll(p => printers.Contains(p.Printer));
                if (profileId != null)
                {
                    s.Printers.AddRange(printers.Select(p => new PrinterProfile { Printer = p, Profile = profileId }));
                }
            });
        }

        public string GetDBVersion(string oemId)
        {
            return Read(StorePath(oemId), s => s.DBVersion);
        }

        public bool CheckAdminPassword(string passwordHash, string oemId)
        {
            return Read(StorePath(oemId), s => string.Equals(s.AdminPassword, passwordHash, StringComparison.OrdinalIgnoreCase));
        }

        public string GetAdminPassword(string oemId)
        {
            return Read(StorePath(oemId), s => s.AdminPassword);
        }

        /// <summary>Empty on success, else the reason.</summary>
        public string SetAdminPassword(PasswordPair passwords, string oemId)
        {
            string result = string.Empty;
            Change(StorePath(oemId), s =>
            {
                if (string.Equals(s.AdminPassword, passwords.OldPassword, StringComparison.OrdinalIgnoreCase))
                {
                    s.AdminPassword = passwords.NewPassword;
                }
                else
                {
                    result = "The old password is not correct";
                }
            });
            return result;
        }

        /// <summary>Removes the private presets of the user.</summary>
        public void ResetDefaults(User user, string oemId)
        {
            Change(StorePath(oemId), s =>
            {
                User known = FindUser(s, user);
                foreach (Preset preset in s.Presets.Where(p => known != null && p.IsPrivate && p.Owner == known.Id).ToList())
                {
                    Remove(s, preset.Id, preset.Id);
                }
            });
        }

        public void ResetFactory(string oemId)
        {
            ResetFactoryCustomPath(StorePath(oemId));
        }

        /// <summary>Keeps only the default presets and those the system created (Creator SYSTEM in their data).</summary>
        public void ResetFactoryCustomPath(string path)
        {
            Change(path, s =>
            {
                foreach (Preset preset in s.Presets.Where(p => !p.IsDefault && (string)XElement.Parse(p.Data).Element("Creator") != "SYSTEM").ToList())
                {
                    Remove(s, preset.Id, preset.Id);
                }
            });
        }

        #endregion

        #region database files

        public Collection<User> GetAllUsers(string path)
        {
            return Read(path, s => new Collection<User>(s.Users));
        }

        public Collection<Preset> GetAllPublicProfilesCustomPath(string path)
        {
            return Read(path, s => new Collection<Preset>(s.Presets.Where(p => p.IsProfile && !p.IsPrivate && !p.IsTemporary).ToList()));
        }

        public Collection<Preset> GetAllPublicPresetsCustomPath(string path)
        {
            return Read(path, s => new Collection<Preset>(s.Presets.Where(p => !p.IsProfile && !p.IsPrivate && !p.IsTemporary).ToList()));
        }

        /// <summary>Guid.Empty: the private presets of every user.</summary>
        public Collection<Preset> GetAllPrivatePresetsCustomPath(string path, Guid userId)
        {
            return Read(path, s => new Collection<Preset>(s.Presets.Where(p => p.IsPrivate && !p.IsTemporary && (userId == Guid.Empty || p.Owner == userId)).ToList()));
        }

        public User GetUserCustomPath(Guid userId, string path)
        {
            return Read(path, s => s.Users.FirstOrDefault(u => u.Id == userId));
        }

        public long GetLastSaveDateCustomPath(Guid id, string path)
        {
            return Read(path, s => s.Presets.Where(p => p.Id == id).Select(p => p.LastSave.Ticks).FirstOrDefault());
        }

        public void RemoveLicensingDataCustomPath(string path)
        {
            Change(path, s => s.Licences = null);
        }

        #endregion

        #region licence data

        /// <summary>The licence data of the database; null when it has none.</summary>
        public Licences GetLicensedMachines(string oemId)
        {
            return Read(StorePath(oemId), s => s.Licences);
        }

        /// <summary>Changes nothing: a replacement makes no licence data, so only the licence data stored
        /// with the database is answered.</summary>
        public void AddDefaultLicenseData(string oemId)
        {
        }

        #endregion

        #region store helpers

        private static Preset DefaultPreset(WafStore s, Guid typeGuid)
        {
            return s.Presets.Where(p => p.TypeGuid == typeGuid && p.IsDefault).OrderBy(p => p.IsTemporary).ThenByDescending(p => p.LastSave).FirstOrDefault();
        }

        /// <summary>The preset and the tree that was last saved with it as its root (the links of its context).</summary>
        private static PresetTreeData LoadTree(WafStore s, Guid id)
        {
            Preset root = s.Presets.FirstOrDefault(p => p.Id == id);
            if (root == null)
            {
                return null;
            }
            List<Link> links = s.Links.Where(l => l.Context == id).ToList();
            List<Preset> presets = new List<Preset> { root };
            presets.AddRange(s.Presets.Where(p => p.Id != id && links.Any(l => l.ChildId == p.Id)));
            return new PresetTreeData { Presets = new Collection<Preset>(presets), Links = new Collection<Link>(links), User = s.Users.FirstOrDefault(u => u.Id == root.Owner) };
        }

        /// <summary>Stores the presets, owned by the tree's user, and the tree's links in place of the
        /// links last saved in the same context.</summary>
        private static void SaveTree(WafStore s, PresetTreeData tree)
        {
            Guid owner = Owner(s, tree.User);
            foreach (Preset preset in tree.Presets)
            {
                preset.Owner = owner;
                s.Presets.RemoveAll(p => p.Id == preset.Id);
                s.Presets.Add(preset);
            }
            if (tree.Links != null && tree.Links.Count > 0)
            {
                Guid context = tree.Links[0].Context;
                s.Links.RemoveAll(l => l.Context == context);
                s.Links.AddRange(tree.Links);
            }
        }

        private static User FindUser(WafStore s, User user)
        {
            if (user == null)
            {
                return null;
            }
            return s.Users.FirstOrDefault(u => string.Equals(u.Domain, user.Domain, StringComparison.OrdinalIgnoreCase) && string.Equals(u.Name, user.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The user known by that id, or by that domain and name, or else a new user.</summary>
        private static Guid Owner(WafStore s, User user)
        {
            if (user == null)
            {
                return Guid.Empty;
            }
            User known = s.Users.FirstOrDefault(u => u.Id == user.Id && user.Id != Guid.Empty) ?? FindUser(s, user);
            if (known == null)
            {
                known = new User { Id = user.Id == Guid.Empty ? Guid.NewGuid() : user.Id, Domain = user.Domain, Name = user.Name };
                s.Users.Add(known);
            }
            return known.Id;
        }

        /// <summary>Where a default preset is replaced, the replacement becomes the default.</summary>
        private static void Remove(WafStore s, Guid removedId, Guid replacementId)
        {
            Preset replacement = s.Presets.FirstOrDefault(p => p.Id == replacementId && replacementId != removedId);
            bool replace = replacement != null;
            if (replace && s.Presets.Any(p => p.Id == removedId && p.IsDefault))
            {
                XElement data = XElement.Parse(replacement.Data);
                data.SetElementValue("IsDefault", "true");
                replacement.Data = data.ToString();
                replacement.IsDefault = true;
            }
            s.Presets.RemoveAll(p => p.Id == removedId);
            s.Links.RemoveAll(l => l.Context == removedId);
            foreach (Link link in s.Links.Where(l => l.ChildId == removedId).ToList())
            {
                RemoveBelow(s, link);
                if (replace)
                {
                    link.ChildId = replacementId;
                    CopyTree(s, replacementId, Guid.Empty, link);
                }
                else
                {
                    s.Links.Remove(link);
                }
            }
            foreach (PrinterProfile printer in s.Printers.Where(p => string.Equals(p.Profile, removedId.ToString(), StringComparison.OrdinalIgnoreCase)).ToList())
            {
                if (replace)
                {
                    printer.Profile = replacementId.ToString();
                }
                else
                {
                    s.Printers.Remove(printer);
                }
            }
        }

        private static void RemoveBelow(WafStore s, Link link)
        {
            foreach (Link child in s.Links.Where(l => l.ParentLinkId == link.LinkId && l.Context == link.Context).ToList())
            {
                RemoveBelow(s, child);
                s.Links.Remove(child);
            }
        }

        /// <summary>Copies the links below sourceParentLink in the tree of sourceRoot under target.</summary>
        private static void CopyTree(WafStore s, Guid sourceRoot, Guid sourceParentLink, Link target)
        {
            foreach (Link link in s.Links.Where(l => l.Context == sourceRoot && l.ParentLinkId == sourceParentLink).ToList())
            {
                Link copy = new Link { LinkId = Guid.NewGuid(), ParentId = link.ParentId, ChildId = link.ChildId, ParentLinkId = target.LinkId, Context = target.Context, Semantic = link.Semantic };
                s.Links.Add(copy);
                CopyTree(s, sourceRoot, link.LinkId, copy);
            }
        }

        #endregion
    }
}
