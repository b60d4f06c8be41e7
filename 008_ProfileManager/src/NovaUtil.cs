/*
 * Keeps one shared NovaUtil that loads the license and the CTL tree, builds the component and
 * breadcrumb registries, and forwards preset and admin calls to the WAF web service. ApplyLicense
 * reads the signed .lic file into LicenseFeatures and then marks CTL nodes hidden.
 * GenerateDictionaries reads those Hidden flags while it builds Views, ComponentGuids and the
 * crumb tree, so the license only shapes the crumbs if ApplyLicense ran first. Most preset methods
 * deserialize XML with Views[...].PresetType or resolve paths through crumbs, so they need
 * GenerateDictionaries to have run. LoadPreset rebuilds a preset object graph from the service's
 * flat preset and link lists, and SavePreset with ParsePreset flattens a graph back into those
 * lists. Each service method creates its own WAFServiceContractClient: it passes App.RemoteAddress
 * when App.Port is set, and otherwise uses the configured endpoint alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.IO;
using System.Text;
using System.Diagnostics;
using NovaPDFComponent;
using NovaPDFComponent.NovaProfileComponentNamespace;
using NovaPDFComponent.BordersComponentNamespace;
using NovaPDFComponent.EmailsComponentNamespace;
using NovaPDFComponent.LinksComponentNamespace;
using NovaPDFComponent.SendEmailsComponentNamespace;
using NovaPDFComponent.SMTPComponentNamespace;
using NovaPDFComponent.EmailRecipientsComponentNamespace;
using NovaPDFComponent.AdvancedOptionsComponentNamespace;
using NovaPDFComponent.AfterSaveActionComponentNamespace;
using NovaPDFComponent.BookmarksComponentNamespace;
using NovaPDFComponent.ContentCompressionComponentNamespace;
using NovaPDFComponent.DocumentInfoComponentNamespace;
using NovaPDFComponent.FontsComponentNamespace;
using NovaPDFComponent.ImageConversionComponentNamespace;
using NovaPDFComponent.ImageDownsamplingComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SaveOptionsComponentNamespace;
using NovaPDFComponent.SecurityComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFComponent.ViewerOptionsComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.ContentComponentNamespace;
using WAFramework;
using WAFramework.Component;
using System.Xml.Serialization;
using System.Windows.Input;
using System.Windows.Documents;
using System.Runtime.InteropServices;
using System.Windows;
using System.Linq;
using System.Security.Cryptography;
using ServiceClient.WAFService;
using System.ServiceModel;
using ServiceClient;
using CTLUtil;
using System.Web;
using Preset = WAFramework.Preset;

namespace ProfileManager
{
    /// <summary>
    /// Singleton holding shared registry and license state. The private constructor is called only
    /// from Instance, on first access.
    /// </summary>
    class NovaUtil
    {
        /// <summary>
        /// Window message id from MessageHelper.RegisterWindowMessage("WAFPresetSaved"), set in the
        /// constructor and sent by BroadcastSaveMessage; it is 0 before the constructor runs.
        /// </summary>
        uint WM_PROFILE_SAVE = 0;
        static NovaUtil _instance = null;

        /// <summary>
        /// Component GUID to view. Filled by GenerateDictionaries and null before it. PresetType
        /// picks the XmlSerializer type for presets, and Semantic and Crumb map path segments to
        /// components.
        /// </summary>
        Dictionary<Guid, NovaView> _views;
        /// <summary>
        /// Component class to its GUID, filled by GenerateDictionaries. ResetDefaults, ResetFactory
        /// and RefreshComboBoxContent index it, so they fail while it is still null.
        /// </summary>
        Dictionary<Type, Guid> _componentGuids;
        /// <summary>
        /// Root crumb of the navigation tree. GenerateDictionaries sets it only when the "profile"
        /// CTL node is not hidden.
        /// </summary>
        NovaCrumb _crumbs;
        /// <summary>
        /// Lazily loaded CTL tree cache; the constructor resets it to null so the CTLTree getter
        /// reads the file on first use.
        /// </summary>
        RootNode _ctlTree = null;

        /// <summary>
        /// Feature code to enabled flag. ApplyLicense rebuilds it on each call, and a feature
        /// missing from the license gets no entry at all.
        /// </summary>
        public Dictionary<int, bool> LicenseFeatures;

        /// <summary>
        /// Name to code table used by ApplyLicense to turn feature names from the license into the
        /// integer keys of LicenseFeatures.
        /// </summary>
        public FeaturesCodes Codes;

        /// <summary>
        /// Loads the CTL file on first access and caches it. With App.Remote the path is
        /// FilesPath\OEMIDStd.ctl. Otherwise it is FilesPath + OEMID\OEMIDStd.ctl with no separator
        /// after FilesPath, so for FilesPath "dir\" and OEMID "A" it reads "dir\A\AStd.ctl". The
        /// cast to RootNode throws InvalidCastException if the file's root object is of another
        /// type.
        /// </summary>
        RootNode CTLTree
        {
            get
            {
                if (_ctlTree == null)
                {
                    if (App.Remote)
                    {
                        _ctlTree = (RootNode)CTLUtil.FileOperations.Import(App.FilesPath + @"\" + App.OEMID + "Std.ctl");
                    }
                    else
                    {
                        _ctlTree = (RootNode)CTLUtil.FileOperations.Import(App.FilesPath + App.OEMID + @"\" + App.OEMID + "Std.ctl");
                    }
                }
                return _ctlTree;
            }
        }

        /// <summary>
        /// Starts with AdminMode off and the CTL tree unloaded, and registers the save message id
        /// once for the lifetime of the singleton.
        /// </summary>
        NovaUtil()
        {
            _ctlTree = null;
            AdminMode = false;
            WM_PROFILE_SAVE = MessageHelper.RegisterWindowMessage("WAFPresetSaved");
        }

        /// <summary>
        /// Creates the single NovaUtil on first access and returns that same object on every later
        /// call.
        /// </summary>
        public static NovaUtil Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NovaUtil();

                }

                return _instance;
            }
        }

        /// <summary>
        /// Off after construction. SavePreset reads it to mark saved presets as admin-created and
        /// to make admin default presets public.
        /// </summary>
        public bool AdminMode
        {
            get;
            set;
        }

        public bool AllowSaveFolderChange
        {
            get;
            set;
        }

        public Guid CallerId
        {
            get;
            set;
        }

        /// <summary>
        /// ComponentGuids, Views and Crumbs expose the fields directly, so they return null until
        /// GenerateDictionaries has run, and callers can change the shared dictionaries.
        /// </summary>
        public Dictionary<Type, Guid> ComponentGuids
        {
            get
            {
                return _componentGuids;
            }
        }

        public Dictionary<Guid, NovaView> Views
        {
            get
            {
                return _views;
            }
        }

        public NovaCrumb Crumbs
        {
            get
            {
                return _crumbs;
            }
        }

        /// <summary>
        /// Notifies listeners that a preset was saved. App.WindowHandle holds a decimal window
        /// handle as text, which Convert.ToUInt32 parses. "0" sends nothing. "-1", text that is not
        /// a number, or a value above uint.MaxValue throws inside the try and is swallowed, so
        /// nothing is sent. A null or empty handle sends to the fixed target 0xFFFF instead.
        /// </summary>
        public void BroadcastSaveMessage()
        {
            if (App.WindowHandle != null && App.WindowHandle != string.Empty && App.WindowHandle.Length > 0)
            {
                try
                {
                    // Convert.ToUInt32 reads base-10 only, so a hex handle such as "0x1A2B" raises
                    // FormatException and falls into the empty catch.
                    uint pp = Convert.ToUInt32(App.WindowHandle);
                    if (pp > 0)
                    {
                        // Sends the registered message id with both message parameters set to
                        // zero; the receiver gets no preset id, only the fact that a save
                        // happened.
                        MessageHelper.SendNotifyMessage(pp, WM_PROFILE_SAVE, 0, 0);
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                MessageHelper.SendNotifyMessage(0xFFFF, WM_PROFILE_SAVE, 0, 0);
            }
        }

        /// <summary>
        /// Finds a CTL node by a '/'-separated name path, for example "a/b" is top-level node "a"
        /// and then its child "b". Split always yields at least one element, so the recursive
        /// helper never gets an empty path. A trailing slash adds an empty last segment that
        /// matches only a node named "". GenerateDictionaries reads .Hidden on the result, so every
        /// name it asks for must exist in the tree.
        /// </summary>
        public ContentType GetSemanticNode(string semanticPath)
        {
            string[] pathElements = semanticPath.Split(new char[] { '/' });
            Collection<string> pathElem = new Collection<string>();
            foreach (string pathE in pathElements)
            {
                pathElem.Add(pathE);
            }
            return GetSemanticNodeByPath(pathElem, CTLTree.ContentNode);
        }
        /// <summary>
        /// Finds the first node in nodes whose Name equals the head segment exactly, and case
        /// matters. It then recurses into that node's children with the rest of the path. It
        /// returns null as soon as a segment has no match. It consumes semanticPath by removing its
        /// head, which GetSemanticNode allows because it builds a fresh collection for each call.
        /// </summary>
        ContentType GetSemanticNodeByPath(Collection<string> semanticPath, Collection<ContentType> nodes)
        {
            ContentType ctrlNode = null;
            foreach (ContentType node in nodes)
            {
                if (node.Name == semanticPath[0])
                {
                    ctrlNode = node;
                    break;
                }
            }
            // Stops on the last segment, returning the match or null, or early when a middle
            // segment was not found.
            if (semanticPath.Count() == 1|| ctrlNode == null)
            {
                return ctrlNode;
            }
            else
            {
                // Drops the matched head so that index 0 is the next segment at the next depth.
                semanticPath.RemoveAt(0);
                return GetSemanticNodeByPath(semanticPath, ctrlNode.ContentNode);
            }
        }

        public void ApplyLicense()
        {
            LicenseFeatures = new Dictionary<int, bool>();
            string[] lic = null;
            if (App.Remote)
            {
                // Same directory rule as CTLTree: remote mode has a backslash after FilesPath, and
                // local mode appends OEMID straight to FilesPath.
                lic = System.IO.File.ReadAllLines(App.FilesPath + @"\" + App.OEMID + ".lic", Encoding.Unicode);
            }
            else
            {
                lic = System.IO.File.ReadAllLines(App.FilesPath + App.OEMID + @"\" + App.OEMID + ".lic", Encoding.Unicode);
            }

            Codes = new FeaturesCodes();
            // Turns true at the "[List]" line; only lines after it are parsed as features, and
            // anything before it is ignored.
            bool listFile = false;
            if (lic[0].StartsWith("SLIC#"))
            {
                if (lic[0].StartsWith("SLIC#01"))
                {
                    // Removes the 7-character "SLIC#01" prefix so that only the Base64 payload is
                    // left for decoding.
                    lic[0] = lic[0].Substring(7);
                    string content = Encoding.UTF8.GetString(Convert.FromBase64String(lic[0]));
                    RSACryptoServiceProvider RSA = App.DecodeRSAPublicKey();
                    SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
                    UTF8Encoding UE = new UTF8Encoding();
                    // Re-encodes the decoded text as UTF-8 before hashing, so the signature must
                    // have been made over the UTF-8 bytes of the payload.
                    byte[] bytes = UE.GetBytes(content);
                    byte[] hash = sha.ComputeHash(bytes);
                    byte[] encryptedData = Convert.FromBase64String(lic[1]);
                    // VerifyHash checks the RSA signature against the SHA-1 digest, with the hash
                    // algorithm given by its OID. A false result sends control to the error
                    // branch.
                    bool validSignature = RSA.VerifyHash(hash, CryptoConfig.MapNameToOID("SHA1"), encryptedData);
                    if (validSignature)
                    {
                        // Splits the verified payload on "\n" alone. The payload must use bare
                        // "\n" line ends, because a trailing "\r" would stop the "[List]" line
                        // from matching.
                        lic = content.Split(new string[] { "\n" }, StringSplitOptions.None);
                    }
                    else
                    {
                        // Empties the line array so the loop below adds no features after a bad
                        // signature.
                        lic = new string[0];
                        ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ApplyLicense: Invalid License file signature");
                        MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK);
                        messageBox.MessageText = App._resources["InvalidOEMID"].ToString();
                        messageBox.MessageCaption = App._resources["MainWindowTitle"].ToString();
                        messageBox.Top = App.UserPrefs.WindowTop;
                        messageBox.Left = App.UserPrefs.WindowLeft;
                        messageBox.Show();
                    }
                    // Example payload "[List]\nFeatA=1\n;note\nFeatB=0" with both names in the
                    // code table gives {codeA: true, codeB: false}. The ";note" line is skipped as
                    // a comment.
                    foreach (string feature in lic)
                    {
                        if (!listFile)
                        {
                            if (feature == "[List]")
                            {
                                listFile = true;
                            }
                        }
                        else
                        {
                            try
                            {
                                // The empty check comes before feature[0], so blank lines are
                                // skipped without an IndexOutOfRangeException.
                                if (feature != null && feature != string.Empty && feature[0] != ';')
                                {
                                    // Splits on every '='. "X=1=2" uses only "1", and a line with
                                    // no '=' throws on line[1] and is skipped by the catch.
                                    string[] line = feature.Split(new char[] { '=' });
                                    string featureName = line[0].Trim();
                                    // Names missing from Codes.featuresCodes are ignored, so they
                                    // neither enable nor hide anything.
                                    if (Codes.featuresCodes.ContainsKey(featureName))
                                    {
                                        int featureCode = Convert.ToInt32(Codes.featuresCodes[line[0].Trim()]);
                                        // Only the value 1 enables a feature. "0" or "2" disables
                                        // it, and text such as "yes" throws FormatException and
                                        // the line is skipped.
                                        bool featureState = Convert.ToInt32(line[1].Trim()) == 1 ? true : false;
                                        // A repeated feature name throws ArgumentException in Add,
                                        // so the first occurrence wins and later ones are dropped
                                        // by the catch.
                                        LicenseFeatures.Add(featureCode, featureState);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                //invalid feature - however continue processing any following features
                            }
                        }
                    }
                }
                else
                {
                    // The first line starts with "SLIC#" but not "SLIC#01": log and show an error,
                    // and no features are read.
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ApplyLicense: Invalid License file version (content does not starts with SLIC#01)");
                    MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK);
                    messageBox.MessageText = App._resources["InvalidOEMID"].ToString();
                    messageBox.MessageCaption = App._resources["MainWindowTitle"].ToString();
                    messageBox.Top = App.UserPrefs.WindowTop;
                    messageBox.Left = App.UserPrefs.WindowLeft;
                    messageBox.Show();
                }
            }
            else
            {
                // The first line lacks "SLIC#": log and show the same error text, with
                // LicenseFeatures left empty.
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "ApplyLicense: Invalid License file version (content does not starts with SLIC#)");
                MessageBoxWindow messageBox = new MessageBoxWindow(MessageBoxWindow.MessageType.Error, MessageBoxWindow.BoxType.OK);
                messageBox.MessageText = App._resources["InvalidOEMID"].ToString();
                messageBox.MessageCaption = App._resources["MainWindowTitle"].ToString();
                messageBox.Top = App.UserPrefs.WindowTop;
                messageBox.Left = App.UserPrefs.WindowLeft;
                messageBox.Show();
            }
            
            // Runs on every path. On a failure the dictionary is empty, so nothing gets hidden.
            // This call also loads the CTL tree if nothing loaded it earlier.
            ApplyFeaturesOnCTLTree(CTLTree.ContentNode, LicenseFeatures);
        }

        #region WAF Service Interfacing Methods

        /// <summary>
        /// Hashes a password as lowercase hex. It asks the service for the database version first:
        /// version 2 or higher uses SHA-1 (40 hex chars) and lower versions use MD5 (32 hex chars).
        /// A null version string converts to 0 and picks MD5. Text that is not a number throws
        /// FormatException.
        /// </summary>
        public static string GetHash(string input)
        {
            WAFServiceContract wafService;
            // App.Port only selects the constructor; the address passed is App.RemoteAddress, and
            // an empty or null port uses the endpoint from configuration.
            if(App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            string dbversion = wafService.GetDBVersion(App.OEMID);

            byte[] hash = null;
            if (Convert.ToInt32(dbversion) >= 2)
            {
                using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
                {
                    hash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
                }
            }
            else
            {
                using (MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    hash = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(input));
                }
            }
            {
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < hash.Length; i++)
                {
                    // "x2" writes each byte as two lowercase hex digits, so bytes 0x0A,0xFF become
                    // "0aff".
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Hashes with GetHash, which makes its own service call for the DB version, then lets the
        /// service compare against the stored admin hash for this OEMID.
        /// </summary>
        public static bool CheckPassword(string password)
        {
            WAFServiceContract wafService;
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            return wafService.CheckAdminPassword(GetHash(password), App.OEMID);

        }
        /// <summary>
        /// Returns whatever the service stores as the admin password for this OEMID; no hashing or
        /// decoding happens here.
        /// </summary>
        public static string GetPassword()
        {
            WAFServiceContract wafService;

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            return wafService.GetAdminPassword(App.OEMID);
        }

        /// <summary>
        /// Sends both passwords hashed with the same GetHash rule. The service returns an error
        /// text, and an empty string means the change was accepted.
        /// </summary>
        public static bool SetAdminPassword(string oldPass, string newPass)
        {
            WAFServiceContract wafService;
            string error = "";

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            error = wafService.SetAdminPassword(new PasswordPair { OldPassword = GetHash(oldPass), NewPassword = GetHash(newPass) },
                                App.OEMID);

            return error.Length == 0;
        }

        /// <summary>
        /// Asks the service to reset defaults for the current Windows domain and user name, sending
        /// an empty user id. It then jumps the state machine to the profile component at path
        /// "profile/". ComponentGuids must already be filled by GenerateDictionaries.
        /// </summary>
        public static void ResetDefaults()
        {
            WAFServiceContract wafService;

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            wafService.ResetDefaults(new User { Domain = Environment.UserDomainName, Name = Environment.UserName, Id = Guid.Empty }, App.OEMID);
            NovaStateMachine.Instance.Jump(Instance.ComponentGuids[typeof(NovaProfileComponent)], "profile/");
        }

        /// <summary>
        /// Same flow as ResetDefaults, except that the service reset is keyed by OEMID alone and no
        /// user is sent.
        /// </summary>
        public static void ResetFactory()
        {
            WAFServiceContract wafService;

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            wafService.ResetFactory(App.OEMID);
            NovaStateMachine.Instance.Jump(Instance.ComponentGuids[typeof(NovaProfileComponent)], "profile/");
        }

        //CTL FUNCTIONS

        private void ApplyFeaturesOnCTLTree(Collection<ContentType> nodes, Dictionary<int, bool> features)
        {
            foreach (ContentType node in nodes)
            {
                ApplyFeaturesOnCTLTree(node.ContentNode, features);
                if (features.ContainsKey(node.Feature) && !features[node.Feature])
                {
                    node.Hidden = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Registers every component: it creates an instance of each to read its GUID and preset
        /// type, and gives them TabIndex 0 to 21, with Layout at -1 and Content at -2. Adding the
        /// same GUID twice would throw in Add. It then builds the crumb tree. Each crumb is added
        /// only when its CTL node is not hidden and its parent crumb exists. The send email crumbs
        /// hold email recipient, email template and smtp, and content holds layout.
        /// </summary>
        public void GenerateDictionaries()
        {
            // Both dictionaries are rebuilt from scratch on every call, so earlier Views entries,
            // crumbs included, are dropped.
            _views = new Dictionary<Guid, NovaView>();
            _componentGuids = new Dictionary<Type, Guid>();

            NovaProfileComponent novaProfileComponent = new NovaProfileComponent();
            ComponentGuids.Add(typeof(NovaProfileComponent), novaProfileComponent.GUID);
            Views.Add(novaProfileComponent.GUID, new NovaView { PresetType = novaProfileComponent.GetPresetType(), TabIndex = 0  });

            BordersComponent bordersComponent = new BordersComponent();
            ComponentGuids.Add(typeof(BordersComponent), bordersComponent.GUID);
            Views.Add(bordersComponent.GUID, new NovaView { PresetType = bordersComponent.GetPresetType(), TabIndex = 1 });

            EmailsComponent emailsComponent = new EmailsComponent();
            ComponentGuids.Add(typeof(EmailsComponent), emailsComponent.GUID);
            Views.Add(emailsComponent.GUID, new NovaView { PresetType = emailsComponent.GetPresetType(), TabIndex = 2 });

            LinksComponent linksComponent = new LinksComponent();
            ComponentGuids.Add(typeof(LinksComponent), linksComponent.GUID);
            Views.Add(linksComponent.GUID, new NovaView { PresetType = linksComponent.GetPresetType(), TabIndex = 3 });

            SendEmailsComponent sendEmailsComponent = new SendEmailsComponent();
            ComponentGuids.Add(typeof(SendEmailsComponent), sendEmailsComponent.GUID);
            Views.Add(sendEmailsComponent.GUID, new NovaView { PresetType = sendEmailsComponent.GetPresetType(), TabIndex = 4 });

            SMTPComponent smtpComponent = new SMTPComponent();
            ComponentGuids.Add(typeof(SMTPComponent), smtpComponent.GUID);
            Views.Add(smtpComponent.GUID, new NovaView { PresetType = smtpComponent.GetPresetType(), TabIndex = 5 });

            EmailRecipientsComponent emailRecipientsComponent = new EmailRecipientsComponent();
            ComponentGuids.Add(typeof(EmailRecipientsComponent), emailRecipientsComponent.GUID);
            Views.Add(emailRecipientsComponent.GUID, new NovaView { PresetType = emailRecipientsComponent.GetPresetType(), TabIndex = 6 });

            AdvancedOptionsComponent advancedOptions = new AdvancedOptionsComponent();
            ComponentGuids.Add(typeof(AdvancedOptionsComponent), advancedOptions.GUID);
            Views.Add(advancedOptions.GUID, new NovaView { PresetType = advancedOptions.GetPresetType(), TabIndex = 7 });

            AfterSaveActionComponent afterSaveActionComponent = new AfterSaveActionComponent();
            ComponentGuids.Add(typeof(AfterSaveActionComponent), afterSaveActionComponent.GUID);
            Views.Add(afterSaveActionComponent.GUID, new NovaView { PresetType = afterSaveActionComponent.GetPresetType(), TabIndex = 8 });

            BookmarksComponent bookmarksComponent = new BookmarksComponent();
            ComponentGuids.Add(typeof(BookmarksComponent), bookmarksComponent.GUID);
            Views.Add(bookmarksComponent.GUID, new NovaView { PresetType = bookmarksComponent.GetPresetType(), TabIndex = 9 });

            ContentCompressionComponent contentCompressionComponent = new ContentCompressionComponent();
            ComponentGuids.Add(typeof(ContentCompressionComponent), contentCompressionComponent.GUID);
            Views.Add(contentCompressionComponent.GUID, new NovaView { PresetType = contentCompressionComponent.GetPresetType(), TabIndex = 10 });

            DocumentInfoComponent documentInfoComponent = new DocumentInfoComponent();
            ComponentGuids.Add(typeof(DocumentInfoComponent), documentInfoComponent.GUID);
            Views.Add(documentInfoComponent.GUID, new NovaView { PresetType = documentInfoComponent.GetPresetType(), TabIndex = 11 });

            FontsComponent fontsComponent = new FontsComponent();
            ComponentGuids.Add(typeof(FontsComponent), fontsComponent.GUID);
            Views.Add(fontsComponent.GUID, new NovaView { PresetType = fontsComponent.GetPresetType(), TabIndex = 12 });

            ImageConversionComponent imageConversionComponent = new ImageConversionComponent();
            ComponentGuids.Add(typeof(ImageConversionComponent), imageConversionComponent.GUID);
            Views.Add(imageConversionComponent.GUID, new NovaView { PresetType = imageConversionComponent.GetPresetType(), TabIndex = 13 });

            ImageDownsamplingComponent imageDownsamplingComponent = new ImageDownsamplingComponent();
            ComponentGuids.Add(typeof(ImageDownsamplingComponent), imageDownsamplingComponent.GUID);
            Views.Add(imageDownsamplingComponent.GUID, new NovaView { PresetType = imageDownsamplingComponent.GetPresetType(), TabIndex = 14 });

            ImageWatermarksComponent imageWatermarksComponent = new ImageWatermarksComponent();
            ComponentGuids.Add(typeof(ImageWatermarksComponent), imageWatermarksComponent.GUID);
            Views.Add(imageWatermarksComponent.GUID, new NovaView { PresetType = imageWatermarksComponent.GetPresetType(), TabIndex = 15 });

            OverlaysComponent overlaysComponent = new OverlaysComponent();
            ComponentGuids.Add(typeof(OverlaysComponent), overlaysComponent.GUID);
            Views.Add(overlaysComponent.GUID, new NovaView { PresetType = overlaysComponent.GetPresetType(), TabIndex = 16 });

            SaveOptionsComponent saveOptionsComponent = new SaveOptionsComponent();
            ComponentGuids.Add(typeof(SaveOptionsComponent), saveOptionsComponent.GUID);
            Views.Add(saveOptionsComponent.GUID, new NovaView { PresetType = saveOptionsComponent.GetPresetType(), TabIndex = 17 });

            SecurityComponent securityComponent = new SecurityComponent();
            ComponentGuids.Add(typeof(SecurityComponent), securityComponent.GUID);
            Views.Add(securityComponent.GUID, new NovaView { PresetType = securityComponent.GetPresetType(), TabIndex = 18 });

            SignaturesComponent signaturesComponent = new SignaturesComponent();
            ComponentGuids.Add(typeof(SignaturesComponent), signaturesComponent.GUID);
            Views.Add(signaturesComponent.GUID, new NovaView { PresetType = signaturesComponent.GetPresetType(), TabIndex = 19 });

            TextWatermarksComponent textWatermarksComponent = new TextWatermarksComponent();
            ComponentGuids.Add(typeof(TextWatermarksComponent), textWatermarksComponent.GUID);
            Views.Add(textWatermarksComponent.GUID, new NovaView { PresetType = textWatermarksComponent.GetPresetType(), TabIndex = 20 });

            ViewerOptionsComponent viewerOptionsComponent = new ViewerOptionsComponent();
            ComponentGuids.Add(typeof(ViewerOptionsComponent), viewerOptionsComponent.GUID);
            Views.Add(viewerOptionsComponent.GUID, new NovaView { PresetType = viewerOptionsComponent.GetPresetType(), TabIndex = 21 });

            LayoutComponent layoutComponent = new LayoutComponent();
            ComponentGuids.Add(typeof(LayoutComponent), layoutComponent.GUID);
            Views.Add(layoutComponent.GUID, new NovaView { GuiHandler = null, PresetType = layoutComponent.GetPresetType(), TabIndex = -1 });

            ContentComponent contentComponent = new ContentComponent();
            ComponentGuids.Add(typeof(ContentComponent), contentComponent.GUID);
            Views.Add(contentComponent.GUID, new NovaView { GuiHandler = null, PresetType = contentComponent.GetPresetType(), TabIndex = -2 });

            NovaCrumb rootCrumb = null;
            // Semantic is set even when no crumb is made. Views can therefore have a Semantic with
            // a null Crumb, which GetCurrentStatePath skips and GetSemanticPaths cannot label.
            Views[novaProfileComponent.GUID].Semantic = "profile";
            // If "profile" is hidden, rootCrumb stays null and every crumb below is skipped,
            // because each one checks its parent crumb.
            if(!GetSemanticNode("profile").Hidden)
            {
                // The root crumb is stored both in _crumbs, exposed as Crumbs, and in the profile
                // view.
                rootCrumb = _crumbs = new NovaCrumb()
                {
                    Name = App._resources["NovaProfile"] as string,
                    Component = novaProfileComponent.GUID,
                    SemanticName = "profile"
                };
                Views[novaProfileComponent.GUID].Crumb = rootCrumb;
            }

            NovaCrumb saveOptionCrumb = null;
            Views[saveOptionsComponent.GUID].Semantic = "save option";
            if (!GetSemanticNode("save option").Hidden && rootCrumb != null)
            {
                // Root children are added in code order, so the crumbs list runs from save option
                // through border and ends with content.
                rootCrumb.Crumbs.Add(saveOptionCrumb = new NovaCrumb
                    {
                        Name = App._resources["SaveOptions"] as string,
                        Component = saveOptionsComponent.GUID,
                        SemanticName = "save option"
                    });
                Views[saveOptionsComponent.GUID].Crumb = saveOptionCrumb;
            }

            NovaCrumb afterSaveActionCrumb = null;
            Views[afterSaveActionComponent.GUID].Semantic = "after save action";
            if(!GetSemanticNode("after save action").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(afterSaveActionCrumb = new NovaCrumb
                {
                    Name = App._resources["AfterSaveAction"] as string,
                    Component = afterSaveActionComponent.GUID,
                    SemanticName = "after save action"
                });
                Views[afterSaveActionComponent.GUID].Crumb = afterSaveActionCrumb;
            }

            NovaCrumb sendEmailCrumb = null;
            Views[sendEmailsComponent.GUID].Semantic = "send email";
            if (!GetSemanticNode("send email").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(sendEmailCrumb = new NovaCrumb
                    {
                        Name = App._resources["SendEmails"] as string,
                        Component = sendEmailsComponent.GUID,
                        SemanticName = "send email"

                    });
                Views[sendEmailsComponent.GUID].Crumb = sendEmailCrumb;
            }

            NovaCrumb emailRecipientCrumb = null;
            Views[emailRecipientsComponent.GUID].Semantic = "email recipient";
            // The email recipient, email template and smtp crumbs check sendEmailCrumb instead of
            // the root, so hiding "send email" also drops all three.
            if (!GetSemanticNode("email recipient").Hidden && sendEmailCrumb != null)
            {
                
                sendEmailCrumb.Crumbs.Add(emailRecipientCrumb = new NovaCrumb
                    {
                        Name = App._resources["EmailRecipients"] as string,
                        Component = emailRecipientsComponent.GUID,
                        SemanticName = "email recipient"
                    });
                Views[emailRecipientsComponent.GUID].Crumb = emailRecipientCrumb;
            }

            NovaCrumb emailCrumb = null;
            Views[emailsComponent.GUID].Semantic = "email template";
            if (!GetSemanticNode("email template").Hidden && sendEmailCrumb != null)
            {
                sendEmailCrumb.Crumbs.Add(emailCrumb = new NovaCrumb
                    {
                        Name = App._resources["Emails"] as string,
                        Component = emailsComponent.GUID,
                        SemanticName = "email template"

                    });
                Views[emailsComponent.GUID].Crumb = emailCrumb;
            }
            
            NovaCrumb smtpCrumb = null;
            Views[smtpComponent.GUID].Semantic = "smtp";
            if (!GetSemanticNode("smtp").Hidden && sendEmailCrumb != null)
            {
                sendEmailCrumb.Crumbs.Add(smtpCrumb = new NovaCrumb
                    {
                        Name = App._resources["SMTP"] as string,
                        Component = smtpComponent.GUID,
                        SemanticName = "smtp"

                    });
                Views[smtpComponent.GUID].Crumb = smtpCrumb;
            }

            NovaCrumb documentInfoCrumb = null;
            Views[documentInfoComponent.GUID].Semantic = "document info";
            if (!GetSemanticNode("document info").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(documentInfoCrumb = new NovaCrumb
                {
                    Name = App._resources["DocumentInfo"] as string,
                    Component = documentInfoComponent.GUID,
                    SemanticName = "document info"
                });
                Views[documentInfoComponent.GUID].Crumb = documentInfoCrumb;
            }
            
            NovaCrumb viewerOptionsCrumb = null;
            Views[viewerOptionsComponent.GUID].Semantic = "viewer option";
            if (!GetSemanticNode("viewer option").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(viewerOptionsCrumb = new NovaCrumb
                    {
                        Name = App._resources["ViewerOptions"] as string,
                        Component = viewerOptionsComponent.GUID,
                        SemanticName = "viewer option"
                    });
                Views[viewerOptionsComponent.GUID].Crumb = viewerOptionsCrumb;
            }

            NovaCrumb fontsCrumb = null;
            Views[fontsComponent.GUID].Semantic = "font";
            if (!GetSemanticNode("font").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(fontsCrumb = new NovaCrumb
                    {
                        Name = App._resources["Fonts"] as string,
                        Component = fontsComponent.GUID,
                        SemanticName = "font"
                    });
                Views[fontsComponent.GUID].Crumb = fontsCrumb;
            }

            NovaCrumb contentCompressionCrumb = null;
            Views[contentCompressionComponent.GUID].Semantic = "content compression";
            if (!GetSemanticNode("content compression").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(contentCompressionCrumb = new NovaCrumb
                    {
                        Name = App._resources["ContentCompression"] as string,
                        Component = contentCompressionComponent.GUID,
                        SemanticName = "content compression"
                    });
                Views[contentCompressionComponent.GUID].Crumb = contentCompressionCrumb;
            }
            
            NovaCrumb imageConversionCrumb = null;
            Views[imageConversionComponent.GUID].Semantic = "image conversion";
            if (!GetSemanticNode("image conversion").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(imageConversionCrumb = new NovaCrumb
                    {
                        Name = App._resources["ImageConversion"] as string,
                        Component = imageConversionComponent.GUID,
                        SemanticName = "image conversion"
                    });
                Views[imageConversionComponent.GUID].Crumb = imageConversionCrumb;
            }

            NovaCrumb imageDownsamplingCrumb = null;
            Views[imageDownsamplingComponent.GUID].Semantic = "image downsampling";
            if (!GetSemanticNode("image downsampling").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(imageDownsamplingCrumb = new NovaCrumb
                    {
                        Name = App._resources["ImageDownsampling"] as string,
                        Component = imageDownsamplingComponent.GUID,
                        SemanticName = "image downsampling"

                    });
                Views[imageDownsamplingComponent.GUID].Crumb = imageDownsamplingCrumb;
            }

            NovaCrumb bookmarksCrumb = null;
            Views[bookmarksComponent.GUID].Semantic = "bookmark";
            if (!GetSemanticNode("bookmark").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(bookmarksCrumb = new NovaCrumb
                {
                    Name = App._resources["Bookmarks"] as string,
                    Component = bookmarksComponent.GUID,
                    SemanticName = "bookmark"
                });
                Views[bookmarksComponent.GUID].Crumb = bookmarksCrumb;
            }

            NovaCrumb securityCrumb = null;
            Views[securityComponent.GUID].Semantic = "security";
            if (!GetSemanticNode("security").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(securityCrumb = new NovaCrumb
                    {
                        Name = App._resources["Security"] as string,
                        Component = securityComponent.GUID,
                        SemanticName = "security"

                    });
                Views[securityComponent.GUID].Crumb = securityCrumb;
            }

            NovaCrumb linksCrumb = null;
            Views[linksComponent.GUID].Semantic = "link";
            if (!GetSemanticNode("link").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(linksCrumb = new NovaCrumb
                    {
                        Name = App._resources["Links"] as string,
                        Component = linksComponent.GUID,
                        SemanticName = "link"
                    });
                Views[linksComponent.GUID].Crumb = linksCrumb;
            }

            NovaCrumb advancedOptionsCrumb = null;
            Views[advancedOptions.GUID].Semantic = "advanced option";
            if (!GetSemanticNode("advanced option").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(advancedOptionsCrumb = new NovaCrumb
                    {
                        Name = App._resources["AdvancedOptions"] as string,
                        Component = advancedOptions.GUID,
                        SemanticName = "advanced option"
                    });
                Views[advancedOptions.GUID].Crumb = advancedOptionsCrumb;
            }

            NovaCrumb imageWatermarksCrumb = null;
            Views[imageWatermarksComponent.GUID].Semantic = "image watermark";
            if (!GetSemanticNode("image watermark").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(imageWatermarksCrumb = new NovaCrumb
                    {
                        Name = App._resources["ImageWatermarks"] as string,
                        Component = imageWatermarksComponent.GUID,
                        SemanticName = "image watermark"
                    });
                Views[imageWatermarksComponent.GUID].Crumb = imageWatermarksCrumb;
            }
            
            NovaCrumb textWatermarksCrumb = null;
            Views[textWatermarksComponent.GUID].Semantic = "text watermark";
            if (!GetSemanticNode("text watermark").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(textWatermarksCrumb = new NovaCrumb
                    {
                        Name = App._resources["TextWatermarks"] as string,
                        Component = textWatermarksComponent.GUID,
                        SemanticName = "text watermark"
                    });
                Views[textWatermarksComponent.GUID].Crumb = textWatermarksCrumb;
            }

            NovaCrumb overlaysCrumb = null;
            Views[overlaysComponent.GUID].Semantic = "overlay";
            if (!GetSemanticNode("overlay").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(overlaysCrumb = new NovaCrumb
                {
                    Name = App._resources["Overlays"] as string,
                    Component = overlaysComponent.GUID,
                    SemanticName = "overlay"
                });
                Views[overlaysComponent.GUID].Crumb = overlaysCrumb;
            }

            NovaCrumb signaturesCrumb = null;
            Views[signaturesComponent.GUID].Semantic = "signature";
            if (!GetSemanticNode("signature").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(signaturesCrumb = new NovaCrumb
                {
                    Name = App._resources["Signatures"] as string,
                    Component = signaturesComponent.GUID,
                    SemanticName = "signature"
                });
                Views[signaturesComponent.GUID].Crumb = signaturesCrumb;
            }

            NovaCrumb bordersCrumb = null;
            Views[bordersComponent.GUID].Semantic = "border";
            if (!GetSemanticNode("border").Hidden && rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(bordersCrumb = new NovaCrumb
                {
                    Name = App._resources["Borders"] as string,
                    Component = bordersComponent.GUID,
                    SemanticName = "border"
                });
                Views[bordersComponent.GUID].Crumb = bordersCrumb;
            }

            NovaCrumb pageCrumb = null;
            Views[contentComponent.GUID].Semantic = "content";
            // Content gets a crumb whenever the root exists; no CTL Hidden check is made for
            // "content".
            if (rootCrumb != null)
            {
                rootCrumb.Crumbs.Add(pageCrumb = new NovaCrumb
                    {
                        Name = App._resources["Content"] as string,
                        Component = contentComponent.GUID,
                        SemanticName = "content"
                    });
                Views[contentComponent.GUID].Crumb = pageCrumb;
            }
            {
                NovaCrumb paperlayoutCrumb = null;
                Views[layoutComponent.GUID].Semantic = "layout";
                // Layout is added under content with no CTL check, so it exists exactly when the
                // content crumb does.
                if (pageCrumb != null)
                {
                    pageCrumb.Crumbs.Add(paperlayoutCrumb = new NovaCrumb
                    {
                        Name = App._resources["Layout"] as string,
                        Component = layoutComponent.GUID,
                        SemanticName = "layout"
                    });
                    Views[layoutComponent.GUID].Crumb = paperlayoutCrumb;
                }
                {
                    NovaCrumb bordersAgainCrumb = null;
                    // Border is registered a second time under layout. When "border" is visible,
                    // Views[border].Crumb is overwritten with this nested crumb, while the
                    // root-level border crumb remains in rootCrumb.Crumbs.
                    Views[bordersComponent.GUID].Semantic = "border";
                    if (!GetSemanticNode("border").Hidden && paperlayoutCrumb != null)
                    {
                        paperlayoutCrumb.Crumbs.Add(bordersAgainCrumb = new NovaCrumb
                        {
                            Name = App._resources["Borders"] as string,
                            Component = bordersComponent.GUID,
                            SemanticName = "border"
                        });
                        Views[bordersComponent.GUID].Crumb = bordersAgainCrumb;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches one preset and deserializes it with the XML type registered for its TypeGuid; no
        /// references are rebuilt. An unregistered TypeGuid throws KeyNotFoundException, and a
        /// result that is not a Preset comes back as null.
        /// </summary>
        public Preset GetPreset(Guid id)
        {
            WAFServiceContract wafService;

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            ServiceClient.WAFService.Preset servicePreset = wafService.GetPreset(id, App.OEMID);
            XmlSerializer serializer = new XmlSerializer(_views[servicePreset.TypeGuid].PresetType);
            StringReader reader = new StringReader(servicePreset.Data);
            return serializer.Deserialize(reader) as Preset;
        }

        /// <summary>
        /// Rebuilds a whole preset graph rooted at id from the service's flat lists. The steps are:
        /// deserialize the presets, build the links, give each link its own copy of a child that is
        /// used more than once, point nested links at their parent link's copy, and wire
        /// references. With regenerate, temporary children and the root get fresh ids, and the root
        /// becomes a private user preset.
        /// </summary>
        public Preset LoadPreset(Guid id, bool regenerate)
        {
            WAFServiceContract wafService;

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            // One call returns every preset and link of the tree, so there is no further service
            // traffic while the graph is built.
            PresetTreeData presetTreeData = wafService.LoadPresetTree(id, App.OEMID);

            Dictionary<Guid, Preset> presetDictionary = new Dictionary<Guid, Preset>();
            Dictionary<Guid, LinkData> linkDictionary = new Dictionary<Guid, LinkData>();

            foreach (ServiceClient.WAFService.Preset servicePreset in presetTreeData.Presets)
            {
                // The serializer type comes from Views, so every preset in the tree must belong to
                // a component registered by GenerateDictionaries.
                XmlSerializer serializer = new XmlSerializer(_views[servicePreset.TypeGuid].PresetType);
                // Layout preset XML has every comma replaced by a dot, so a value stored as "12,5"
                // becomes "12.5", which XmlSerializer reads as a decimal. Any other comma anywhere
                // in that XML changes too.
                if (servicePreset.Data.Contains("<LayoutsPreset") && servicePreset.Data.Contains("</LayoutsPreset>") && servicePreset.Data.Contains(","))
                    servicePreset.Data = servicePreset.Data.Replace(',', '.');
                
                StringReader reader = new StringReader(servicePreset.Data);
                // A preset id listed twice is deserialized only once; the first copy is kept.
                if (!presetDictionary.ContainsKey(servicePreset.Id))
                {
                    presetDictionary.Add(servicePreset.Id, serializer.Deserialize(reader) as Preset);
                }
            }

            foreach (ServiceClient.WAFService.Link link in presetTreeData.Links)
            {
                // Parent and Child first point at the shared dictionary objects. A link id listed
                // twice, or a link naming a preset absent from the list, throws here.
                linkDictionary.Add(link.LinkId, new LinkData { ParentId = link.ParentLinkId, Parent = presetDictionary[link.ParentId], Child = presetDictionary[link.ChildId] });
            }

            foreach (Guid presetId in presetDictionary.Keys)
            {
                // Lazy query, re-run by Count and by foreach; it finds every link whose child is
                // this preset.
                IEnumerable<LinkData> links = linkDictionary.Values.Where(l => l.Child.Id == presetId);
                if (links.Count() > 1)
                {

                    foreach (LinkData link in links)
                    {
                        // For a preset used as a child by more than one link, each of those links
                        // gets its own copy, built through a constructor of the preset's type that
                        // takes the original. Without it, edits under one parent would show under
                        // all of them. The dictionary keeps the original object.
                        link.Child = Activator.CreateInstance(link.Child.GetType(), link.Child) as Preset;
                    }
                }
            }


            // Must run after the copying. Example: preset P under links L1 and L2 gets copies C1
            // and C2, and a link L3 with ParentLinkId L1 is re-pointed so that its parent is C1.
            // Links with an empty ParentLinkId keep the dictionary parent, which is the root.
            foreach (Guid linkId in linkDictionary.Keys)
            {
                LinkData localLink = linkDictionary[linkId];
                if (localLink.ParentId != Guid.Empty)
                {
                    localLink.Parent = linkDictionary[localLink.ParentId].Child;
                }
            }

            foreach (ServiceClient.WAFService.Link link in presetTreeData.Links)
            {
                LinkData localLink = linkDictionary[link.LinkId];
                // Wires the graph in service link order, so reference lists keep that order per
                // semantic.
                localLink.Parent.AddReference(link.Semantic, localLink.Child);
                if (localLink.Child.IsTemporary)
                {
                    if (regenerate)
                    {
                        // Temporary children get a fresh id only when regenerating; otherwise they
                        // keep their stored id.
                        localLink.Child.Id = Guid.NewGuid();
                    }
                }
            }
            // The regenerated root is a new private user preset with a new id. A later SavePreset
            // then stores it as a separate preset rather than over the one it was loaded from.
            if (regenerate)
            {
                presetDictionary[id].IsDefault = false;
                presetDictionary[id].Creator = PresetCreator.User;
                presetDictionary[id].IsPrivate = true;
                presetDictionary[id].Id = Guid.NewGuid();
            }
            // Outside vendor mode, vendor-made non-root presets whose Name or Description is a
            // resource key are shown with the localized text. Text that is not a key stays
            // unchanged.
            if (!App.VendorMode)
            {
                foreach (var item in presetDictionary.Values)
                {
                    if (item.Creator == PresetCreator.Vendor && !item.IsRoot)
                    {
                        if (App._resources.Contains(item.Metadata.Name))
                        {
                            item.Metadata.Name = App._resources[item.Metadata.Name] as string;
                        }
                        if (App._resources.Contains(item.Metadata.Description))
                        {
                            item.Metadata.Description = App._resources[item.Metadata.Description] as string;
                        }
                    }
                }
            }
            // Returns the root object. If id is not among the loaded presets this throws
            // KeyNotFoundException.
            return presetDictionary[id];
        }
        /// <summary>
        /// Asks the service to add its default license data for this OEMID; nothing comes back to
        /// the caller.
        /// </summary>
        public void AddDefaultLicenseData()
        {
            WAFServiceContract wafService;
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            wafService.AddDefaultLicenseData(App.OEMID);
        }

        /// <summary>
        /// Serializes a preset with its own runtime type and fills the service record around it.
        /// Single quotes in the XML are doubled, so "it's" is stored as "it''s". IsProfile comes
        /// from IsRoot, IsVendor from the creator, and LastSave is the current UTC time.
        /// </summary>
        ServiceClient.WAFService.Preset SerializePreset(Preset preset)
        {
            Type type = preset.GetType();
            XmlSerializer serializer = new XmlSerializer(type);
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, preset);
            return new ServiceClient.WAFService.Preset
            {
                Data = writer.ToString().Replace("'", "''"),
                Id = preset.Id,
                IsDefault = preset.IsDefault,
                IsPrivate = preset.IsPrivate,
                IsProfile = preset.IsRoot,
                IsTemporary = preset.IsTemporary,
                IsVendor = preset.Creator == PresetCreator.Vendor,
                TypeGuid = preset.Component,
                LastSave = DateTime.UtcNow,
                Name = preset.Metadata.Name
            };
        }

        /// <summary>
        /// Saves one preset, or the whole graph when saveTree is true. It changes the passed preset
        /// first: admin mode marks it Admin-made and makes a default preset public, and vendor mode
        /// then overrides that to Vendor-made and public. Without saveTree only the preset is sent,
        /// with no links.
        /// </summary>
        public void SavePreset(Preset preset, bool saveTree = false)
        {
            WAFServiceContract wafService;
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            ObservableCollection<ServiceClient.WAFService.Preset> presets = new ObservableCollection<ServiceClient.WAFService.Preset>();
            ObservableCollection<ServiceClient.WAFService.Link> links = new ObservableCollection<ServiceClient.WAFService.Link>();
            if (Instance.AdminMode)
            {
                preset.Creator = PresetCreator.Admin;
                if (preset.IsDefault)
                {
                    preset.IsPrivate = false;
                }
            }
            if (App.VendorMode)
            {
                preset.Creator = PresetCreator.Vendor;
                preset.IsPrivate = false;
            }
            if (saveTree)
            {
                ParsePreset(preset, presets, links, preset.Id, Guid.Empty);
            }
            else
            {
                presets.Add(SerializePreset(preset));
            }
            // The user record carries the current Windows domain and name with a new random id on
            // each save.
            var treeData = new PresetTreeData
            {
                Links = links,
                Presets = presets,
                User = new User { Domain = Environment.UserDomainName, Name = Environment.UserName, Id = Guid.NewGuid() }
            };
            wafService.SavePresetTree(treeData, App.OEMID);

            // For presets of either of two fixed component ids, a second call asks the service to
            // run "ScaleLayout". The parameters are the preset id as 32 hex digits with no dashes,
            // then ";" and the OEMID.
            if (preset.Component == Guid.Parse("{FC4A8291-E1C9-4448-B8D8-152445009D12}") || preset.Component == Guid.Parse("{6A75C3BA-38B0-4ed4-97B1-8610CFE74BAC}"))
                wafService.ExecuteSpecialOp(new SpecialOpInput { OperationName = "ScaleLayout", OperationParameters = preset.Id.ToString("N") + ";" + App.OEMID });
        }

        /// <summary>
        /// Flattens a graph in pre-order: the preset is added before its children, and each child's
        /// link after that child's subtree. Every link gets a new id, and a child passes its own
        /// link id down as ParentLinkId, which is the chain LoadPreset follows. For R→F→G the
        /// presets are [R,F,G] and the links are [F→G with parent link L1, R→F with an empty parent
        /// link]. A preset referenced twice is sent twice.
        /// </summary>
        void ParsePreset(Preset preset, ObservableCollection<ServiceClient.WAFService.Preset> presets, ObservableCollection<ServiceClient.WAFService.Link> links, Guid context, Guid parentLink)
        {
            presets.Add(SerializePreset(preset));

            foreach (string semantic in preset.References.Keys)
            {
                foreach (Preset refPreset in preset.References[semantic])
                {
                    Guid linkId = Guid.NewGuid();
                    ParsePreset(refPreset, presets, links, context, linkId);
                    links.Add(new ServiceClient.WAFService.Link { LinkId = linkId, ChildId = refPreset.Id, ParentId = preset.Id, ParentLinkId = parentLink, Semantic = semantic, Context = context });
                }
            }
        }

        #region Utility methods

        /// <summary>
        /// Refills a component's preset list for the current user without vendor-defined extras,
        /// using the GUID registered for the component's runtime type.
        /// </summary>
        public static void RefreshComboBoxContent(Component cmp)
        {
            RefreshPresetCollection(cmp.Presets, Instance.ComponentGuids[cmp.GetType()], false);
        }

        /// <summary>
        /// Returns Existing when the service holds at least one preset of this component for the
        /// current user, and New when the reply is null or empty.
        /// </summary>
        public static CheckStateResult CheckState(Guid stateComponent)
        {
            WAFServiceContract wafService;

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }

            Collection<ServiceClient.WAFService.Preset> presets = wafService.GetPresetsByComponent(new PresetsByUserRequest
            {
                ComponentId = stateComponent,
                User = new User { Domain = Environment.UserDomainName, Name = Environment.UserName }
            }, App.OEMID, false, null, App.VendorMode);

            if (presets != null && presets.Count > 0)
            {
                return CheckStateResult.Existing;
            }
            return CheckStateResult.New;
        }

        /// <summary>
        /// Counts the current user's presets of one fixed component id. A null reply throws here,
        /// because Count is read without a check.
        /// </summary>
        public static int GetProfilesCount()
        {
            WAFServiceContract wafService;

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }


            Collection<ServiceClient.WAFService.Preset> presets = wafService.GetPresetsByComponent(new PresetsByUserRequest
            {
                ComponentId = new Guid("{24A7772A-B55E-4FAC-8DE2-9811DA6D927C}"),
                User = new User { Domain = Environment.UserDomainName, Name = Environment.UserName }
            }, App.OEMID, false, null, App.VendorMode);

            return presets.Count;
        }

        /// <summary>
        /// Turns the semantic path into crumb GUIDs, asks the service for the matching contextual
        /// preset, and loads it with regenerate. The caller gets an unsaved private copy with fresh
        /// ids.
        /// </summary>
        public static Preset CreateNewContextualPreset(string semanticPath)
        {
            WAFServiceContract wafService;
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            GuidPath guidPath = new GuidPath();
            guidPath.Guids = Instance.GetCurrentStatePath(semanticPath);
            ServiceClient.WAFService.Preset sPreset = wafService.GetContextualPreset(guidPath, App.OEMID);
            return Instance.LoadPreset(sPreset.Id, true);
        }

        /// <summary>
        /// Loads the component's default preset with regenerate, giving a new private copy that can
        /// be edited without touching the default.
        /// </summary>
        public static Preset CreateNewDefaultBasedPreset(Guid componentGuid)
        {
            WAFServiceContract wafService;

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            ServiceClient.WAFService.Preset sPreset = wafService.GetDefaultPresetByTypeGuid(componentGuid,App.OEMID);
            return Instance.LoadPreset(sPreset.Id, true);
        }

        /// <summary>
        /// Same lookup as CreateNewContextualPreset but without regenerate, so the stored preset
        /// comes back with its original ids.
        /// </summary>
        public static Preset GetDefaultContextualPreset(string semanticPath)
        {
            WAFServiceContract wafService;
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            GuidPath guidPath = new GuidPath();
            guidPath.Guids = Instance.GetCurrentStatePath(semanticPath);
            ServiceClient.WAFService.Preset sPreset = wafService.GetContextualPreset(guidPath, App.OEMID);
            return Instance.LoadPreset(sPreset.Id, false);
        }

        /// <summary>
        /// Returns the stored default preset of the component with its ids unchanged.
        /// </summary>
        public static Preset GetDefaultPresetByComponent(Guid componentGuid)
        {
            WAFServiceContract wafService;

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            ServiceClient.WAFService.Preset sPreset = wafService.GetDefaultPresetByTypeGuid(componentGuid, App.OEMID);
            return Instance.LoadPreset(sPreset.Id, false);
        }

        /// <summary>
        /// Skips the service and returns string.Empty when App.PrinterName is empty. A null name is
        /// not empty, so it is still sent.
        /// </summary>
        public static string GetActiveProfile()
        {
            WAFServiceContract wafService;

            if (App.PrinterName != string.Empty)
            {
                if (App.Port != null && App.Port != string.Empty)
                {
                    wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                }
                else
                {
                    wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }
                return wafService.GetActiveProfile(App.PrinterName, App.OEMID);
            }
            return string.Empty;
        }

        /// <summary>
        /// A preset counts as used when the service reports at least one link with it as the child.
        /// </summary>
        public static bool IsPresetUsed(Guid presetId)
        {
            WAFServiceContract wafService;
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            Collection<ServiceClient.WAFService.Link> links = wafService.GetPresetLinksByChild(presetId, App.OEMID);
            return (links.Count != 0);
        }

        /// <summary>
        /// Leaves the whole check to the service; no links are loaded here.
        /// </summary>
        public static bool IsPresetUsedByPublicProfile(Guid presetId)
        {
            WAFServiceContract wafService;
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }

            return wafService.CheckForPublicParent(presetId, App.OEMID);
        }

        /// <summary>
        /// The Link object only carries the two ids: ParentId holds the preset to remove and
        /// ChildId holds its replacement.
        /// </summary>
        public static void RemoveAndReplacePreset(Guid removedId, Guid replacementId)
        {
            WAFServiceContract wafService;
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            ServiceClient.WAFService.Link link = new ServiceClient.WAFService.Link { ParentId = removedId, ChildId = replacementId };
            wafService.RemovePreset(link, App.OEMID);
        }

        /// <summary>
        /// Removes the preset through the service call that takes no replacement id.
        /// </summary>
        public static void RemovePreset(Guid removedId)
        {
            WAFServiceContract wafService;
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            wafService.RemovePresetNoReplacement(removedId, App.OEMID);
        }

        /// <summary>
        /// Replaces the contents of collection with the service's presets of one component, sorted
        /// by stored name. Sorting happens before localization, so the order follows the stored
        /// names or resource keys, not the shown text. A null reply leaves collection untouched.
        /// The list is cleared only after all items deserialized.
        /// </summary>
        public static void RefreshPresetCollection(Collection<Preset> collection, Guid componentGuid, bool considerVendorDefinedPresets)
        {
            WAFServiceContract wafService;

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            Collection<ServiceClient.WAFService.Preset> presets = wafService.GetPresetsByComponent(new PresetsByUserRequest
            {
                ComponentId = componentGuid,
                User = new User { Domain = Environment.UserDomainName, Name = Environment.UserName }
            }, App.OEMID, considerVendorDefinedPresets, null, App.VendorMode);

            if (presets != null)
            {
                List<Preset> presetList = new List<Preset>();
                // One serializer serves every item, so each returned preset must deserialize as
                // the component's registered preset type.
                XmlSerializer serializer = new XmlSerializer(Instance.Views[componentGuid].PresetType);
                foreach (ServiceClient.WAFService.Preset p in presets)
                {
                    StringReader reader = new StringReader(p.Data);
                    presetList.Add(serializer.Deserialize(reader) as Preset);
                }

                var presetsSorted = from x in presetList
                                    orderby x.Metadata.Name ascending
                                    select x;

                collection.Clear();
                foreach (var item in presetsSorted)
                {
                    // Localizes vendor-made non-root presets outside vendor mode, the same way
                    // LoadPreset does.
                    if (!App.VendorMode && item.Creator == PresetCreator.Vendor && !item.IsRoot)
                    {
                        if (App._resources.Contains(item.Metadata.Name))
                        {
                            item.Metadata.Name = App._resources[item.Metadata.Name] as string;
                        }
                        if (App._resources.Contains(item.Metadata.Description))
                        {
                            item.Metadata.Description = App._resources[item.Metadata.Description] as string;
                        }
                    }
                    // Outside vendor mode, presets that are both default and vendor-made are left
                    // out. Example: a vendor default is hidden, while an admin default or a vendor
                    // non-default is listed.
                    if (App.VendorMode || !item.IsDefault || item.Creator != PresetCreator.Vendor)
                    {
                        collection.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Maps each non-empty '/' segment to the GUID of the first view whose crumb's SemanticName
        /// matches it, ignoring case. "profile/send email/smtp" gives three GUIDs. A segment with
        /// no matching crumb, as for a hidden component, is skipped, so the result can be shorter
        /// than the path.
        /// </summary>
        public ObservableCollection<Guid> GetCurrentStatePath(string semanticPath)
        {
            ObservableCollection<Guid> guids = new ObservableCollection<Guid>();
            string[] path = semanticPath.Split(new char[] { '/' });
            foreach (string semantic in path)
            {
                if (semantic != "")
                {
                    foreach (KeyValuePair<Guid, NovaView> entry in Views)
                    {
                        NovaView view = entry.Value;
                        // Views without a crumb are skipped, so semantics that
                        // GenerateDictionaries could not attach never match.
                        if (view.Crumb != null && view.Crumb.SemanticName.ToLower().Equals(semantic.ToLower()))
                        {
                            guids.Add(entry.Key);
                            break;
                        }
                    }
                }
            }
            return guids;
        }

        /// <summary>
        /// Walks the references depth-first and collects every private descendant, but not root
        /// itself. For each it adds a label such as "Fonts: My preset" to paths and the preset
        /// itself to targets at the same index. A private child whose component has no crumb throws
        /// on Crumb.Name.
        /// </summary>
        public void GetSemanticPaths(Preset root, ObservableCollection<string> paths, ObservableCollection<Preset> targets, string currentPath)
        {

            foreach (var reference in root.References)
            {
                foreach (Preset child in reference.Value)
                {
                    string path = Views[child.Component].Semantic;
                    if (child.IsPrivate)
                    {
                        paths.Add(Views[child.Component].Crumb.Name + @": " + child.Metadata.Name);
                        targets.Add(child);
                    }
                    GetSemanticPaths(child, paths, targets, currentPath + @"/" + path);
                }
            }
        }

        /// <summary>
        /// Asks the service to compile one fixed preset id for this OEMID; the result is not
        /// returned to the caller.
        /// </summary>
        internal void GetCompiledPreset()
        {
            WAFServiceContract wafService;
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }

            wafService.CompilePreset(new Guid("{5eaa904b-806f-4005-892c-c068c86d9b86}"), App.OEMID);
        }

        /// <summary>
        /// Returns the printers that the service lists for this profile id as their active profile.
        /// </summary>
        public static Collection<string> GetPrintersWhereActiveProfile(string profileId)
        {
            WAFServiceContract wafService;

            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }

            return wafService.GetPrintersForActiveProfile(profileId, App.OEMID);
        }

        /// <summary>
        /// Returns the service's public profiles as raw service records; the XML is not
        /// deserialized.
        /// </summary>
        public static Collection<ServiceClient.WAFService.Preset> GetPublicProfiles()
        {
            WAFServiceContract wafService;
            
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            return wafService.GetAllPublicProfiles(App.OEMID);
        }

        /// <summary>
        /// Returns the service records it lists as children of parentGuid, without deserializing
        /// them.
        /// </summary>
        public static Collection<ServiceClient.WAFService.Preset> GetAllChildren(Guid parentGuid)
        {
            WAFServiceContract wafService;
            
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            return wafService.GetAllChildren(parentGuid, App.OEMID);
        }

        /// <summary>
        /// Sends the printer names and the profile to the service in one call, together with the
        /// OEMID.
        /// </summary>
        public static void UpdatePrintersActiveProfile(Collection<string> printers, string profile)
        {
            WAFServiceContract wafService;
            
            
            if (App.Port != null && App.Port != string.Empty)
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
            }
            else
            {
                wafService = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }

             wafService.UpdatePrintersActiveProfile(printers, profile, App.OEMID);
        }
        #endregion
    }
}
