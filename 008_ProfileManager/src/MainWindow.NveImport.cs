/*
 * Imports profiles into the preset store, one per entry in parser.profiles. For each entry,
 * ReadProfiles builds a root NovaProfilePreset and a fresh preset for each PDF component, then
 * fills them from that section's settings via parser.GetSetting. Most settings arrive as numeric
 * or "0"/"1" strings and are turned into enums, booleans, scaled doubles or "#AARRGGBB" colour
 * strings. Passwords go through ReadString and are encrypted with one shared key before being
 * stored. Overlay, signature and watermark presets are saved as soon as they turn out to be
 * enabled; the other presets are linked with AddReference and saved at the end of the iteration,
 * with the profile saved last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using CryptUtil;
using LayoutEditor;
using NovaPDFComponent.BookmarksComponentNamespace;
using NovaPDFComponent.ContentCompressionComponentNamespace;
using NovaPDFComponent.ImageConversionComponentNamespace;
using NovaPDFComponent.ImageDownsamplingComponentNamespace;
using NovaPDFComponent.NovaProfileComponentNamespace;
using NovaPDFComponent.SaveOptionsComponentNamespace;
using NovaPDFComponent.SecurityComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.ViewerOptionsComponentNamespace;
using ServiceClient;
using WAFramework;

namespace ProfileManager
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public void ReadProfiles(IniParser parser, ImportProfilesWindow import)
		{
            // This one constant is passed to every NovaCryptUtil.EncryptString call below. All
            // imported password fields (save, action, SMTP, security, overlay, signature and image
            // watermark) are therefore encrypted with the same key.
            const string EncryptionKey = "ENCRYPTION_KEY_PLACEHOLDER";
            // StackFrame(true) captures file and line information for the call site, so the log
            // entry records the source file name and line number. Without debugging symbols,
            // GetFileName yields null and GetFileLineNumber yields 0, and the entry is still
            // written. The same pattern is used for every log call in the method.
            Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Start reading each profile");
            // These locals are declared once but reassigned with new instances at the start of
            // every loop iteration, so no preset object carries over from one imported profile to
            // the next.
            NovaProfilePreset profile = null;
            NovaPDFComponent.LinksComponentNamespace.LinksPreset linksPreset = null;
            NovaPDFComponent.BordersComponentNamespace.BordersPreset bordersPreset = null;
            NovaPDFComponent.EmailsComponentNamespace.EmailsPreset emailsPreset = null;
            NovaPDFComponent.SMTPComponentNamespace.SMTPPreset smtpPreset = null;
            NovaPDFComponent.EmailRecipientsComponentNamespace.EmailRecipientsPreset recipientsPreset = null;
            NovaPDFComponent.SendEmailsComponentNamespace.SendEmailsPreset sendEmailsPreset = null;
            NovaPDFComponent.AdvancedOptionsComponentNamespace.AdvancedOptionsPreset advancedOptionsPreset = null;
            NovaPDFComponent.AfterSaveActionComponentNamespace.AfterSaveActionPreset afterSavePreset = null;
            NovaPDFComponent.BookmarksComponentNamespace.BookmarksPreset bookmarksPreset = null;
            NovaPDFComponent.ContentCompressionComponentNamespace.ContentCompressionPreset compressPreset = null;
            NovaPDFComponent.DocumentInfoComponentNamespace.DocumentInfoPreset infoPreset = null;
            NovaPDFComponent.FontsComponentNamespace.FontsPreset fontsPreset = null;
            NovaPDFComponent.ImageConversionComponentNamespace.ImageConversionPreset conversionPreset = null;
            NovaPDFComponent.ImageDownsamplingComponentNamespace.ImageDownsamplingPreset downsamplingPreset = null;
            NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset imageWatermarksPreset = null;
            NovaPDFComponent.OverlaysComponentNamespace.OverlaysPreset overlayPreset = null;
            NovaPDFComponent.SaveOptionsComponentNamespace.SaveOptionsPreset savePreset = null;
            NovaPDFComponent.SecurityComponentNamespace.SecurityPreset securityPreset = null;
            NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset signaturePreset = null;
            NovaPDFComponent.TextWatermarksComponentNamespace.TextWatermarksPreset textWatermarksPreset = null;
            NovaPDFComponent.ViewerOptionsComponentNamespace.ViewerOptionsPreset viewerPreset = null;
            NovaPDFComponent.ContentComponentNamespace.ContentPreset contentPreset = null;
            NovaPDFComponent.LayoutComponentNamespace.LayoutsPreset contentLayoutPreset = null;
            NovaPDFComponent.BordersComponentNamespace.BordersPreset contentBordersPreset = null;
            // Receives the output of every ReadString call. Because it is an out argument, each
            // call overwrites it, so each null check below tests only the value from the call just
            // before it.
            string Pass = string.Empty;
            // Gives the stacking order of overlay, text watermark and image watermark layouts: it
            // starts at 5 and grows by 5 each time one of them is saved. It is declared outside
            // the loop and is not reset per profile. For example, if the first profile saves an
            // overlay (5) and one text watermark (10), the second profile's overlay gets 15.
            int overlayZindex = 5;
			// The key of each pair is the section name. It becomes the profile name and is passed
			// as the section to every GetSetting lookup in this iteration.
			foreach(KeyValuePair<string, Boolean> SectionName in parser.profiles)
			{
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Reading profile " + SectionName.Key);
                // The profile is a root preset with a new identity. Default() runs before any
                // imported value is assigned, so any field the section does not set keeps its
                // default.
                profile = new NovaProfilePreset() { IsDefault = false, IsRoot = true, Id = Guid.NewGuid() };
                profile.Default();
                profile.Metadata.Name = SectionName.Key;
                IniParser.SectionPair section = new IniParser.SectionPair();
                section.Key = "PublicProfile";
                section.Section = SectionName.Key;
                // Privacy comes from the import window's entry for this section. The profile is
                // private when that entry is not marked public, and each component preset below
                // copies this flag.
                profile.IsPrivate = !(import.ProfilesList[import.getProfile(section.Section)].IsPublic);
                // Presets are marked as created by an administrator or a user according to the
                // mode NovaUtil.Instance reports when the import runs.
                profile.Creator = NovaUtil.Instance.AdminMode ? PresetCreator.Admin : PresetCreator.User;
                // Each component preset is built the same way: it is marked non-default, takes
                // privacy and creator from the profile, gets a fresh Guid, and then calls
                // Default(). Section values are assigned only after Default(), so they are not
                // overwritten by it.
                bordersPreset = new NovaPDFComponent.BordersComponentNamespace.BordersPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                bordersPreset.Default();
                linksPreset = new NovaPDFComponent.LinksComponentNamespace.LinksPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                linksPreset.Default();
                emailsPreset = new NovaPDFComponent.EmailsComponentNamespace.EmailsPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                emailsPreset.Default();
                smtpPreset = new NovaPDFComponent.SMTPComponentNamespace.SMTPPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                smtpPreset.Default();
                recipientsPreset = new NovaPDFComponent.EmailRecipientsComponentNamespace.EmailRecipientsPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                recipientsPreset.Default();
                sendEmailsPreset = new NovaPDFComponent.SendEmailsComponentNamespace.SendEmailsPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                sendEmailsPreset.Default();
                advancedOptionsPreset = new NovaPDFComponent.AdvancedOptionsComponentNamespace.AdvancedOptionsPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                advancedOptionsPreset.Default();
                afterSavePreset = new NovaPDFComponent.AfterSaveActionComponentNamespace.AfterSaveActionPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                afterSavePreset.Default();
                bookmarksPreset = new NovaPDFComponent.BookmarksComponentNamespace.BookmarksPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                bookmarksPreset.Default();
                // Unlike the other component presets here, the content-compression preset is
                // created with IsDefault set to true.
                compressPreset = new NovaPDFComponent.ContentCompressionComponentNamespace.ContentCompressionPreset() { IsDefault = true, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                compressPreset.Default();
                infoPreset = new NovaPDFComponent.DocumentInfoComponentNamespace.DocumentInfoPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                infoPreset.Default();
                fontsPreset = new NovaPDFComponent.FontsComponentNamespace.FontsPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                fontsPreset.Default();
                conversionPreset = new NovaPDFComponent.ImageConversionComponentNamespace.ImageConversionPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                conversionPreset.Default();
                downsamplingPreset = new NovaPDFComponent.ImageDownsamplingComponentNamespace.ImageDownsamplingPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                downsamplingPreset.Default();
                overlayPreset = new NovaPDFComponent.OverlaysComponentNamespace.OverlaysPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                overlayPreset.Default();
                savePreset = new NovaPDFComponent.SaveOptionsComponentNamespace.SaveOptionsPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                savePreset.Default();
                securityPreset = new NovaPDFComponent.SecurityComponentNamespace.SecurityPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                securityPreset.Default();
                signaturePreset = new NovaPDFComponent.SignaturesComponentNamespace.SignaturesPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                signaturePreset.Default();
                textWatermarksPreset = new NovaPDFComponent.TextWatermarksComponentNamespace.TextWatermarksPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                textWatermarksPreset.Default();
                viewerPreset = new NovaPDFComponent.ViewerOptionsComponentNamespace.ViewerOptionsPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                viewerPreset.Default();
                //Content presets
                contentPreset = new NovaPDFComponent.ContentComponentNamespace.ContentPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), IsTemporary = true};
                contentPreset.Default();
                // The content layout is given the page size from the section and a width and
                // height of 1.0 anchored at offset 0. Together with the 1.0 stretching factors and
                // AllowStretching off, this makes it span the full form.
                contentLayoutPreset = new NovaPDFComponent.LayoutComponentNamespace.LayoutsPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), IsTemporary = true};
                contentLayoutPreset.Default();
                // Page Width and Page Height are read here and read again for every overlay,
                // signature and watermark layout. All layouts of one profile therefore share the
                // same form size.
                contentLayoutPreset.FormWidth = Convert.ToDouble(parser.GetSetting(SectionName, "Page Width"));
                contentLayoutPreset.FormHeight = Convert.ToDouble(parser.GetSetting(SectionName, "Page Height"));
                contentLayoutPreset.BoundingWidth = contentLayoutPreset.OriginalWidth = contentLayoutPreset.Width = 1.0;
                contentLayoutPreset.BoundingHeight = contentLayoutPreset.OriginalHeight = contentLayoutPreset.Height = 1.0;
                contentLayoutPreset.LeftAnchor.Offset = 0;
                contentLayoutPreset.TopAnchor.Offset = 0;
                contentLayoutPreset.XStretching = 1.0;
                contentLayoutPreset.YStretching = 1.0;
                contentLayoutPreset.AllowStretching = false;
                contentLayoutPreset.RotationXStretching = 1.0;
                contentLayoutPreset.RotationYStretching = 1.0;
                // This borders preset hangs under the content layout. It is the preset that
                // receives the hyperlink border style, width and colour further down, while
                // bordersPreset is attached to the links preset.
                contentBordersPreset = new NovaPDFComponent.BordersComponentNamespace.BordersPreset() { IsDefault = false, IsTemporary = true, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
                contentBordersPreset.Default();
                // contents ---- end

                NovaPDFUtils.NovaUtil.LocationType location = NovaPDFUtils.NovaUtil.LocationType.FOLDER;
				// "Save Local" equal to 0 selects LOCAL; any other number keeps FOLDER. A null
				// setting converts to 0 and so also gives LOCAL. The chosen location is reused for
				// the save options, overlay, signature, signature image and image watermarks.
				if(Convert.ToInt32(parser.GetSetting(SectionName, "Save Local")) == 0)
				{
					location = NovaPDFUtils.NovaUtil.LocationType.LOCAL;
				}

				// Document information
				
				infoPreset.DocumentAuthor = parser.GetSetting (SectionName, "Document Author");
				// The literal "<Default>" is replaced with the "[N]" token for author, creator and
				// title. Keywords and subject are copied unchanged. Equals is called on the
				// returned string, so these three settings must not come back null.
				if (infoPreset.DocumentAuthor.Equals ("<Default>"))
				{
					infoPreset.DocumentAuthor = "[N]";
				}
				
				infoPreset.DocumentCreator = parser.GetSetting (SectionName, "Document Creator");
				if (infoPreset.DocumentCreator.Equals ("<Default>"))
				{
					infoPreset.DocumentCreator = "[N]";
				}
				
				infoPreset.DocumentKeywords = parser.GetSetting (SectionName, "Document Keywords");
				
				infoPreset.DocumentSubject = parser.GetSetting (SectionName, "Document Subject");
				
				infoPreset.DocumentTitle = parser.GetSetting (SectionName, "Document Title");
				if (infoPreset.DocumentTitle.Equals ("<Default>"))
				{
					infoPreset.DocumentTitle = "[N]";
				}
				
				// Viewer Options

				int index = 0;
				// Values 0 to 3 map to the four page layouts. Any other number leaves the layout
				// chosen by viewerPreset.Default().
				index = Convert.ToInt32 (parser.GetSetting (SectionName, "Document Page Layout"));
				switch (index)
				{
					case 0:
						viewerPreset.PageLayout = PageLayoutType.SINGLE_PAGE;
						break;
					case 1:
						viewerPreset.PageLayout = PageLayoutType.ONE_COLUMN;
						break;
					case 2:
						viewerPreset.PageLayout = PageLayoutType.TWO_COLUMNS_LEFT;
						break;
					case 3:
						viewerPreset.PageLayout = PageLayoutType.TWO_COLUMNS_RIGHT;
						break;
				}
				
				// Only 0 and 1 are recognised. Any other scaling value leaves the default in
				// place.
				index = Convert.ToInt32(parser.GetSetting(SectionName, "Document Page Scaling"));
				switch (index)
				{
					case 0:
						viewerPreset.PageScaling = PageScalingType.NONE;
						break;
					case 1:
						viewerPreset.PageScaling = PageScalingType.APP_DEFAULT;
						break;
				}

				// Only 0, 1, 2 and 5 are mapped. Values 3, 4 and anything else keep the default
				// page mode.
				index = Convert.ToInt32(parser.GetSetting(SectionName, "Document Page Mode"));
				switch (index)
				{
					case 0:
						viewerPreset.PageMode = PageModeType.USE_NONE;
						break;
					case 1:
						viewerPreset.PageMode = PageModeType.USE_BOOKMARKS;
						break;
					case 2:
						viewerPreset.PageMode = PageModeType.USE_ATTACHMENT;
						break;
					case 5:
						viewerPreset.PageMode = PageModeType.USE_LAYERS;
						break;
				}

				// Most flags in this method use the same test: any text other than exactly "0",
				// including an empty or null setting, turns the flag on.
				viewerPreset.StartPage = (parser.GetSetting(SectionName, "Document Use Page Number") != "0");
				viewerPreset.PageNumber = Convert.ToInt32 (parser.GetSetting (SectionName, "Document Page Number"));

				// Values 0 to 3 select a fit mode directly. Value 4 reads a percentage, and only
				// 25, 50, 75, 100, 150, 200, 300 and 400 are mapped, so a percentage such as 125
				// leaves Zoom at its default. Other magnification values also leave the default.
				index = Convert.ToInt32(parser.GetSetting(SectionName, "Document Page Magnification"));
				switch (index)
				{
					case 0:
						viewerPreset.Zoom = ZoomType.PAGE_NOROTATE;
						break;
					case 1:
						viewerPreset.Zoom = ZoomType.FITTO_WIDTH;
						break;
					case 2:
						viewerPreset.Zoom = ZoomType.FITTO_HEIGHT;
						break;
					case 3:
						viewerPreset.Zoom = ZoomType.PAGE_FIT;
						break;
					case 4:
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Document Magnification Percent"));
						switch (index)
						{
							case 25:
								viewerPreset.Zoom = ZoomType.PAGE_25;
								break;
							case 50:
								viewerPreset.Zoom = ZoomType.PAGE_50;
								break;
							case 75:
								viewerPreset.Zoom = ZoomType.PAGE_75;
								break;
							case 100:
								viewerPreset.Zoom = ZoomType.PAGE_100;
								break;
							case 150:
								viewerPreset.Zoom = ZoomType.PAGE_150;
								break;
							case 200:
								viewerPreset.Zoom = ZoomType.PAGE_200;
								break;
							case 300:
								viewerPreset.Zoom = ZoomType.PAGE_300;
								break;
							case 400:
								viewerPreset.Zoom = ZoomType.PAGE_400;
								break;
						}
						break;
				}

				// Saving

				int prompt_save_dialog = Convert.ToInt32(parser.GetSetting(SectionName, "Prompt Save Dialog"));
				// Both settings are read before deciding. Prompt 1 with advanced 1 gives ADV,
				// prompt 1 with advanced 0 gives STD, and prompt 0 gives NONE. A prompt value such
				// as 2, or prompt 1 with advanced 2, matches no branch and keeps the default
				// prompt type.
				int save_use_advanced_dialog = Convert.ToInt32(parser.GetSetting(SectionName, "Save Use Advanced Dialog"));

				if (prompt_save_dialog == 1 && save_use_advanced_dialog == 1)
				{
					savePreset.PromptSaveType = PromptSaveDialogTypes.ADV;
				}
				else if (prompt_save_dialog == 1 && save_use_advanced_dialog == 0)
				{
					savePreset.PromptSaveType = PromptSaveDialogTypes.STD;
				}
				else if(prompt_save_dialog == 0)
				{
					savePreset.PromptSaveType = PromptSaveDialogTypes.NONE;
				}

                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Save type for profile " + SectionName.Key + " is " + savePreset.PromptSaveType);

                // Only an exact 0 takes the no-prompt path. Every other value, including ones the
                // prompt-type chain did not recognise, takes the "Ask" path below.
                if (prompt_save_dialog == 0) // NO Prompt
				{
					// Strategies 0 to 6 map in order to NEW, OVERWRITE, APPEND, PROMPT,
					// KEEPSOURCE, REPLACESOURCE and SKIP. Any other number leaves FileExistsAction
					// at its default.
					index = Convert.ToInt32(parser.GetSetting(SectionName, "File Conflict Strategy"));
					if (index == 0)
					{
						savePreset.FileExistsAction = FileExistsActionTypes.NEW;
					}
					else if (index == 1)
					{
						savePreset.FileExistsAction = FileExistsActionTypes.OVERWRITE;
					}
					else if (index == 2)
					{
						savePreset.FileExistsAction = FileExistsActionTypes.APPEND;
					}
					else if (index == 3)
					{
						savePreset.FileExistsAction = FileExistsActionTypes.PROMPT;
					}
					else if (index == 4)
					{
						savePreset.FileExistsAction = FileExistsActionTypes.KEEPSOURCE;
					}
					else if (index == 5)
					{
						savePreset.FileExistsAction = FileExistsActionTypes.REPLACESOURCE;
					}
					else if (index == 6)
					{
						savePreset.FileExistsAction = FileExistsActionTypes.SKIP;
					}

					savePreset.FileName = parser.GetSetting(SectionName, "Save File");
					savePreset.SelectedFolder = parser.GetSetting(SectionName, "Save Folder");
					// Without a save prompt, the file and folder come from "Save File" and "Save
					// Folder", and the folder type is fixed at 3 whatever the section contains.
					savePreset.SelectedFolderType = 3;
				}
				else
				{
					// When a prompt is shown, the "Ask" variants of the file and folder keys are
					// used instead, and the folder type comes from the section.
					savePreset.FileName = parser.GetSetting(SectionName, "Save File Ask");
					savePreset.SelectedFolder = parser.GetSetting(SectionName, "Save Folder Ask");
					// A missing or non-numeric "Save Use Folder Ask" throws inside Convert. It is
					// swallowed here, so SelectedFolderType keeps its default. A stored 4 is
					// stored as 0, and 0 to 3 pass through unchanged, e.g. "4" becomes 0 and "2"
					// stays 2.
					try
					{
						int folderType = Convert.ToInt32(parser.GetSetting(SectionName, "Save Use Folder Ask"));
						if (folderType == 4)
						{
							folderType = 0;
						}
						savePreset.SelectedFolderType = folderType;
					}
					catch
					{

					}

                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Save File Password");
                    // The save-file and network passwords are imported only on the prompting path.
                    // Each is encrypted only when ReadString produced a non-null value; otherwise
                    // the preset's password field keeps its default. The log lines around the call
                    // mark progress and do not include the password text.
                    ReadString(parser.GetSetting(SectionName, "Save File Password"), out Pass);
					if (Pass != null)
					{
						savePreset.PDFPassword = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
					}
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting Save File Password");

                    savePreset.UserName = parser.GetSetting(SectionName, "Save Net User Name");
					
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Save Net Password");
                    ReadString(parser.GetSetting(SectionName, "Save Net Password"), out Pass);
					if (Pass != null)
					{
						savePreset.Password = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
					}
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting Save Net Password");
                }
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Location for profile " + SectionName.Key + " is " + location);
                // The location is assigned after both branches, so it applies whether or not a
                // save dialog is prompted.
                savePreset.Location = location;

				// Post save action
				
				index = Convert.ToInt32(parser.GetSetting(SectionName, "Post Save Open"));
				// 0 turns off both the default viewer and running an application. 1 consults "Use
				// Default Viewer" to choose one of the two. Any other value leaves the profile's
				// after-save defaults untouched.
				if (index == 0)
				{
					profile.OpenDefaultViewer = false;
					profile.RunApplication = false;
					afterSavePreset.ApplicationFile = "";
				}
				else if (index == 1)
				{
					// The default viewer and a custom application are exclusive. When the viewer
					// is chosen, RunApplication is cleared and the application path emptied;
					// otherwise the application, its arguments and network credentials are read.
					profile.OpenDefaultViewer = (parser.GetSetting(SectionName, "Use Default Viewer") != "0");
					if (profile.OpenDefaultViewer)
					{
						profile.RunApplication = false;
						afterSavePreset.ApplicationFile = "";
					}
					else
					{
						profile.RunApplication = true;
						afterSavePreset.ApplicationFile = parser.GetSetting(SectionName, "Action Application");
						afterSavePreset.CommandLineParameters = parser.GetSetting(SectionName, "Action Arguments");
						afterSavePreset.UserName = parser.GetSetting(SectionName, "Action Net User Name");
                        Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Action Net Password");
                        // This password is imported only when an application is to be run after
                        // saving; in every other case afterSavePreset.Password keeps its default.
                        ReadString(parser.GetSetting(SectionName, "Action Net Password"), out Pass);
						if (Pass != null)
						{
							afterSavePreset.Password = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
						}
                        Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Action Net Password");
                    }
                }
				
				//Advanced options
				
				advancedOptionsPreset.OptimizeImageSequences = (parser.GetSetting(SectionName, "Image Optimization") != "0");
				// These advanced-option flags, like most booleans here, are true for any value
				// other than "0".
				advancedOptionsPreset.CorrectLineWidth = (parser.GetSetting(SectionName, "Correct Line Widths") != "0");
				advancedOptionsPreset.CorrectFillColors = (parser.GetSetting(SectionName, "Correct Fill Colors") != "0");
				advancedOptionsPreset.IgnoreEmptyPages = (parser.GetSetting(SectionName, "Ignore Empty Pages") != "0");
				advancedOptionsPreset.OptimizeText = (parser.GetSetting(SectionName, "Optimize Text") != "0");
				
				//Fonts
				fontsPreset.EmbedAllUsedFonts = (parser.GetSetting (SectionName, "Embed All Fonts") != "0");
				// The three embedding switches are copied as independent flags. The per-font lists
				// below add entries to FontInfoList on top of them.
				fontsPreset.EmbedFontSubsets = (parser.GetSetting (SectionName, "Embed Font Subset") != "0");
				fontsPreset.ForceEmbeddingOfProtectedFonts = (parser.GetSetting (SectionName, "Force Embed Protected") != "0");
				
				string list = null;
				char[] deLimiter;
                // Only an exact "1" enables the list. The list text is split on ';' and every
                // piece becomes one always-embed entry. Empty pieces are kept, so "Arial;Tahoma;"
                // adds "Arial", "Tahoma" and an empty name.
                if (parser.GetSetting(SectionName, "Use Embed Fonts List") == "1")
                {
                    list = parser.GetSetting(SectionName, "Always Embed Fonts List");
                    if (list != null && list != String.Empty)
                    {
                        deLimiter = new char[] { ';' };
                        foreach (string font in list.Split(deLimiter))
                        {
                            fontsPreset.FontInfoList.Add(new NovaPDFComponent.FontsComponentNamespace.FontInfo() { FontName = font, AlwaysEmbedFont = true, NeverEmbedFont = false });
                        }
                    }

                }
                // Never-embed entries are appended to the same FontInfoList after the always-embed
                // ones. A font named in both lists therefore gets two entries with opposite flags.
                if (parser.GetSetting(SectionName, "Use Never Embed Fonts List") == "1")
                {
                    list = parser.GetSetting(SectionName, "Never Embed Fonts List");
                    if (list != null && list != String.Empty)
                    {
                        deLimiter = new char[] { ';' };
                        foreach (string font in list.Split(deLimiter))
                        {
                            fontsPreset.FontInfoList.Add(new NovaPDFComponent.FontsComponentNamespace.FontInfo() { FontName = font, AlwaysEmbedFont = false, NeverEmbedFont = true });
                        }
                    }
                }

                //Graphics
                int sel_index = Convert.ToInt32(parser.GetSetting(SectionName, "Graphics Configuration"));
				// The graphics configuration drives three independent blocks. 0 to 3 turn on
				// compression for all four content kinds; 1 also turns on downsampling; 2 and 3
				// also turn on conversion; 5 reads each option separately. 4, or any value outside
				// 0 to 5, ends with compression, downsampling and conversion all off.
				if (sel_index >= 0 && sel_index <= 3)//preserve content or else or customized coming from previous version
				{
					// Content compression
					profile.EnableContentCompression = true;
					//text
					compressPreset.CompressTG = true;
					// Method 0 is LZW, whose level is compared with 5; method 1 is FLATE, compared
					// with 77. Equal gives MEDIUM, below gives LOW, above gives HIGH. For example,
					// FLATE at 60 is LOW and at 90 is HIGH. Another method number keeps the
					// default type and level, although CompressTG is already true.
					index = Convert.ToInt32(parser.GetSetting(SectionName, "Text Compression Method"));
					if (index == 0)
					{
						compressPreset.CompressTypeTG = CompressType.LZW;
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Text Compression Level"));
						if (index == 5)
						{
							compressPreset.CompressLevelTG = CompressLevel.MEDIUM;
						}
						else
						{
							compressPreset.CompressLevelTG = index < 5 ? CompressLevel.LOW : CompressLevel.HIGH;
						}
					}
					else if(index == 1)
					{
						compressPreset.CompressTypeTG = CompressType.FLATE;
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Text Compression Level"));
						if (index == 77)
						{
							compressPreset.CompressLevelTG = CompressLevel.MEDIUM;
						}
						else
						{
							compressPreset.CompressLevelTG = index < 77 ? CompressLevel.LOW : CompressLevel.HIGH;
						}
					}

					//image
					compressPreset.CompressHC = true;
					// Image compression uses the same method and level mapping as text, from its
					// own "Image" keys. LZW level 3 becomes LOW and LZW level 9 becomes HIGH.
					index = Convert.ToInt32(parser.GetSetting(SectionName, "Image Compression Method"));
					if (index == 0)
					{
						compressPreset.CompressTypeHC = CompressType.LZW;
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Image Compression Level"));
						if (index == 5)
						{
							compressPreset.CompressLevelHC = CompressLevel.MEDIUM;
						}
						else
						{
							compressPreset.CompressLevelHC = index < 5 ? CompressLevel.LOW : CompressLevel.HIGH;
						}
					}
					else if (index == 1)
					{
						compressPreset.CompressTypeHC = CompressType.FLATE;
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Image Compression Level"));
						if (index == 77)
						{
							compressPreset.CompressLevelHC = CompressLevel.MEDIUM;
						}
						else
						{
							compressPreset.CompressLevelHC = index < 77 ? CompressLevel.LOW : CompressLevel.HIGH;
						}
					}

					//Indexed
					compressPreset.CompressI = true;
					// Indexed-image compression repeats the mapping with the "Indexed" keys. A
					// FLATE level of exactly 77 gives MEDIUM.
					index = Convert.ToInt32(parser.GetSetting(SectionName, "Indexed Compression Method"));
					if (index == 0)
					{
						compressPreset.CompressTypeI = CompressType.LZW;
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Indexed Compression Level"));
						if (index == 5)
						{
							compressPreset.CompressLevelI = CompressLevel.MEDIUM;
						}
						else
						{
							compressPreset.CompressLevelI = index < 5 ? CompressLevel.LOW : CompressLevel.HIGH;
						}
					}
					else if (index == 1)
					{
						compressPreset.CompressTypeI = CompressType.FLATE;
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Indexed Compression Level"));
						if (index == 77)
						{
							compressPreset.CompressLevelI = CompressLevel.MEDIUM;
						}
						else
						{
							compressPreset.CompressLevelI = index < 77 ? CompressLevel.LOW : CompressLevel.HIGH;
						}
					}
					
					//Monochrome
					compressPreset.CompressM= true;
					// Monochrome compression repeats the mapping with the "Monochrome" keys. This
					// is the last of the four kinds that a preset configuration from 0 to 3
					// enables unconditionally.
					index = Convert.ToInt32(parser.GetSetting(SectionName, "Monochrome Compression Method"));
					if (index == 0)
					{
						compressPreset.CompressTypeM = CompressType.LZW;
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Monochrome Compression Level"));
						if (index == 5)
						{
							compressPreset.CompressLevelM = CompressLevel.MEDIUM;
						}
						else
						{
							compressPreset.CompressLevelM = index < 5 ? CompressLevel.LOW : CompressLevel.HIGH;
						}
					}
					else if (index == 1)
					{
						compressPreset.CompressTypeM = CompressType.FLATE;
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Monochrome Compression Level"));
						if (index == 77)
						{
							compressPreset.CompressLevelM = CompressLevel.MEDIUM;
						}
						else
						{
							compressPreset.CompressLevelM = index < 77 ? CompressLevel.LOW : CompressLevel.HIGH;
						}
					}
				}
				else
				{
					// Reached for 4, 5 and any other out-of-range value. For 5, the customised
					// block further down turns individual compression kinds back on and recomputes
					// EnableContentCompression.
					compressPreset.CompressTG = false;
					compressPreset.CompressHC = false;
					compressPreset.CompressI = false;
					compressPreset.CompressM = false;
					profile.EnableContentCompression = false;
				}

				// Downsampling is switched on for all three image kinds only for value 1. Each
				// kind's DPI and type come straight from the section, with the type number cast to
				// DownsampleType without range checking.
				if (sel_index == 1) //preserve quality
				{
					// Content downsampling
					profile.EnableImageDownsampling = true;
					//Color
					downsamplingPreset.DownsampleHC = true;
					downsamplingPreset.ResolutionHC = Convert.ToInt32(parser.GetSetting(SectionName, "Downsample High Color Img DPI"));
					downsamplingPreset.DownsampleTypeHC = (DownsampleType)Convert.ToInt64(parser.GetSetting(SectionName, "Downsample High Color Img Type"));
					//Indexed
					downsamplingPreset.DownsampleI = true;
					downsamplingPreset.ResolutionI = Convert.ToInt32(parser.GetSetting(SectionName, "Downsample Indexed Img DPI"));
					downsamplingPreset.DownsampleTypeI = (DownsampleType)Convert.ToInt64(parser.GetSetting(SectionName, "Downsample Indexed Img Type"));
					//Monochrome
					downsamplingPreset.DownsampleM = true;
					downsamplingPreset.ResolutionM = Convert.ToInt32(parser.GetSetting(SectionName, "Downsample Monochrome Img DPI"));
					downsamplingPreset.DownsampleTypeM = (DownsampleType)Convert.ToInt32(parser.GetSetting(SectionName, "Downsample Monochrome Img Type"));
					
				}
				else
				{
					// Clears downsampling for every configuration except 1. The customised block
					// can still set it again for 5.
					profile.EnableImageDownsampling = false;
					downsamplingPreset.DownsampleHC = false;
					downsamplingPreset.DownsampleI = false;
					downsamplingPreset.DownsampleM = false;
				}

				// Conversion is turned on for the high-colour, indexed and text-and-graphics kinds
				// only for 2 and 3. Type and threshold are copied as integers, and the dither
				// method is cast to DitherType.
				if(sel_index == 2 || sel_index == 3) // monochrome / bitonal
				{
					// Content image conversion
					profile.EnableImageConversion = true;
					//color
					conversionPreset.ConvertHC = true;
					conversionPreset.ConvertTypeHC = Convert.ToInt32(parser.GetSetting(SectionName, "Convert High Color Img Type"));
					conversionPreset.DitherHC = (parser.GetSetting(SectionName, "Dither High Color Img") != "0");
					conversionPreset.DitherTypeHC = (DitherType)Convert.ToInt32(parser.GetSetting(SectionName, "Dither High Color Img Method"));
					conversionPreset.TresholdHC = Convert.ToInt32(parser.GetSetting(SectionName, "Convert High Color Img Trashold"));
					//Indexed
					conversionPreset.ConvertI = true;
					conversionPreset.ConvertTypeI = Convert.ToInt32(parser.GetSetting(SectionName, "Convert Indexed Img Type"));
					conversionPreset.DitherI = (parser.GetSetting(SectionName, "Dither Indexed Img") != "0");
					conversionPreset.DitherTypeI = (DitherType)Convert.ToInt32(parser.GetSetting(SectionName, "Dither Indexed Img Method"));
					conversionPreset.TresholdI = Convert.ToInt32(parser.GetSetting(SectionName, "Convert Indexed Img Trashold"));
					//Monochrome
					conversionPreset.ConvertTG = true;
					conversionPreset.ConvertTypeTG = Convert.ToInt32(parser.GetSetting(SectionName, "Convert Text and Graphics Type"));
					conversionPreset.TresholdTG = Convert.ToInt32(parser.GetSetting(SectionName, "Convert Monochrome Text Trashold"));
					
				}
				else
				{
					// Clears conversion for every configuration except 2 and 3. The customised
					// block can re-enable individual kinds for 5.
					profile.EnableImageConversion = false;
					conversionPreset.ConvertHC = false;
					conversionPreset.ConvertI = false;
					conversionPreset.ConvertTG = false;
				}

				// In the customised case, each kind has its own "Use …" switch, and its method and
				// level are read only when that switch is on. A kind that is switched off keeps
				// the method and level from Default().
				if(sel_index == 5) //customized
				{
					// Content compression
					//Text
					compressPreset.CompressTG = (parser.GetSetting(SectionName, "Use Text Compression") != "0");
					if (compressPreset.CompressTG)
					{
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Text Compression Method"));
						if (index == 0)
						{
							compressPreset.CompressTypeTG = CompressType.LZW;
							index = Convert.ToInt32(parser.GetSetting(SectionName, "Text Compression Level"));
							if (index == 5)
							{
								compressPreset.CompressLevelTG = CompressLevel.MEDIUM;
							}
							else
							{
								compressPreset.CompressLevelTG = index < 5 ? CompressLevel.LOW : CompressLevel.HIGH;
							}
						}
						else if (index == 1)
						{
							compressPreset.CompressTypeTG = CompressType.FLATE;
							index = Convert.ToInt32(parser.GetSetting(SectionName, "Text Compression Level"));
							if (index == 77)
							{
								compressPreset.CompressLevelTG = CompressLevel.MEDIUM;
							}
							else
							{
								compressPreset.CompressLevelTG = index < 77 ? CompressLevel.LOW : CompressLevel.HIGH;
							}
						}
					}
					
					//image
					compressPreset.CompressHC = (parser.GetSetting(SectionName, "Use Image Compression") != "0");
					if(compressPreset.CompressHC)
					{
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Image Compression Method"));
						if (index == 0)
						{
							compressPreset.CompressTypeHC = CompressType.LZW;
							index = Convert.ToInt32(parser.GetSetting(SectionName, "Image Compression Level"));
							if (index == 5)
							{
								compressPreset.CompressLevelHC = CompressLevel.MEDIUM;
							}
							else
							{
								compressPreset.CompressLevelHC = index < 5 ? CompressLevel.LOW : CompressLevel.HIGH;
							}
						}
						else if (index == 1)
						{
							compressPreset.CompressTypeHC = CompressType.FLATE;
							index = Convert.ToInt32(parser.GetSetting(SectionName, "Image Compression Level"));
							if (index == 77)
							{
								compressPreset.CompressLevelHC = CompressLevel.MEDIUM;
							}
							else
							{
								compressPreset.CompressLevelHC = index < 77 ? CompressLevel.LOW : CompressLevel.HIGH;
							}
						}
					}

					//indexed
					compressPreset.CompressI = (parser.GetSetting(SectionName, "Use Indexed Image Compression") != "0");
					if(compressPreset.CompressI)
					{
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Indexed Compression Method"));
						if (index == 0)
						{
							compressPreset.CompressTypeI = CompressType.LZW;
							index = Convert.ToInt32(parser.GetSetting(SectionName, "Indexed Compression Level"));
							if (index == 5)
							{
								compressPreset.CompressLevelI = CompressLevel.MEDIUM;
							}
							else
							{
								compressPreset.CompressLevelI = index < 5 ? CompressLevel.LOW : CompressLevel.HIGH;
							}
						}
						else if (index == 1)
						{
							compressPreset.CompressTypeI = CompressType.FLATE;
							index = Convert.ToInt32(parser.GetSetting(SectionName, "Indexed Compression Level"));
							if (index == 77)
							{
								compressPreset.CompressLevelI = CompressLevel.MEDIUM;
							}
							else
							{
								compressPreset.CompressLevelI = index < 77 ? CompressLevel.LOW : CompressLevel.HIGH;
							}
						}
					}

					//monochrome
					compressPreset.CompressM = (parser.GetSetting(SectionName, "Use Monochrome Image Compression") != "0");
					if(compressPreset.CompressM)
					{
						index = Convert.ToInt32(parser.GetSetting(SectionName, "Monochrome Compression Method"));
						if (index == 0)
						{
							compressPreset.CompressTypeM = CompressType.LZW;
							index = Convert.ToInt32(parser.GetSetting(SectionName, "Monochrome Compression Level"));
							if (index == 5)
							{
								compressPreset.CompressLevelM = CompressLevel.MEDIUM;
							}
							else
							{
								compressPreset.CompressLevelM = index < 5 ? CompressLevel.LOW : CompressLevel.HIGH;
							}
						}
						else if (index == 1)
						{
							compressPreset.CompressTypeM = CompressType.FLATE;
							index = Convert.ToInt32(parser.GetSetting(SectionName, "Monochrome Compression Level"));
							if (index == 77)
							{
								compressPreset.CompressLevelM = CompressLevel.MEDIUM;
							}
							else
							{
								compressPreset.CompressLevelM = index < 77 ? CompressLevel.LOW : CompressLevel.HIGH;
							}
						}
					}

					// Content compression is enabled on the profile if at least one of the four
					// kinds ended up on. For example, only monochrome on still enables it, and all
					// four off disables it.
					if(compressPreset.CompressTG || compressPreset.CompressI || compressPreset.CompressM || compressPreset.CompressHC)
					{
						profile.EnableContentCompression = true;
					}
					else
					{
						profile.EnableContentCompression = false;
					}

					// Content downsampling
					//color
					downsamplingPreset.DownsampleHC = (parser.GetSetting(SectionName, "Downsample High Color Img") != "0");
					if(downsamplingPreset.DownsampleHC)
					{
						downsamplingPreset.ResolutionHC = Convert.ToInt32(parser.GetSetting(SectionName, "Downsample High Color Img DPI"));
						downsamplingPreset.DownsampleTypeHC = (DownsampleType)Convert.ToInt64(parser.GetSetting(SectionName, "Downsample High Color Img Type"));

					}
					
					//indexed
					downsamplingPreset.DownsampleI = (parser.GetSetting(SectionName, "Downsample Indexed Img") != "0");
					if(downsamplingPreset.DownsampleI)
					{
						downsamplingPreset.ResolutionI = Convert.ToInt32(parser.GetSetting(SectionName, "Downsample Indexed Img DPI"));
						downsamplingPreset.DownsampleTypeI = (DownsampleType)Convert.ToInt64(parser.GetSetting(SectionName, "Downsample Indexed Img Type"));
					}

					//monochrome
					downsamplingPreset.DownsampleM = (parser.GetSetting(SectionName, "Downsample Monochrome Img") != "0");
					if(downsamplingPreset.DownsampleM)
					{
						downsamplingPreset.ResolutionM = Convert.ToInt32(parser.GetSetting(SectionName, "Downsample Monochrome Img DPI"));
						downsamplingPreset.DownsampleTypeM = (DownsampleType)Convert.ToInt32(parser.GetSetting(SectionName, "Downsample Monochrome Img Type"));
					}

					// Downsampling is enabled on the profile when any of the three kinds is on.
					if(downsamplingPreset.DownsampleHC || downsamplingPreset.DownsampleI || downsamplingPreset.DownsampleM)
					{
						profile.EnableImageDownsampling = true;
					}
					else
					{
						profile.EnableImageDownsampling = false;
					}

					// Content image conversion
					//color
					conversionPreset.ConvertHC = (parser.GetSetting(SectionName, "Convert High Color Img") != "0");
					if(conversionPreset.ConvertHC)
					{
						conversionPreset.ConvertTypeHC = Convert.ToInt32(parser.GetSetting(SectionName, "Convert High Color Img Type"));
						conversionPreset.DitherHC = (parser.GetSetting(SectionName, "Dither High Color Img") != "0");
						conversionPreset.DitherTypeHC = (DitherType)Convert.ToInt32(parser.GetSetting(SectionName, "Dither High Color Img Method"));
						conversionPreset.TresholdHC = Convert.ToInt32(parser.GetSetting(SectionName, "Convert High Color Img Trashold"));
					}

					//indexed
					conversionPreset.ConvertI = (parser.GetSetting(SectionName, "Convert Indexed Img") != "0");
					if(conversionPreset.ConvertI)
					{
						conversionPreset.ConvertTypeI = Convert.ToInt32(parser.GetSetting(SectionName, "Convert Indexed Img Type"));
						conversionPreset.DitherI = (parser.GetSetting(SectionName, "Dither Indexed Img") != "0");
						conversionPreset.DitherTypeI = (DitherType)Convert.ToInt32(parser.GetSetting(SectionName, "Dither Indexed Img Method"));
						conversionPreset.TresholdI = Convert.ToInt32(parser.GetSetting(SectionName, "Convert Indexed Img Trashold"));
					}

					// Text-and-graphics conversion has no dithering settings; only its type and
					// threshold are read.
					conversionPreset.ConvertTG = (parser.GetSetting(SectionName, "Convert Text and graphics") != "0");
					if(conversionPreset.ConvertTG)
					{
						conversionPreset.ConvertTypeTG = Convert.ToInt32(parser.GetSetting(SectionName, "Convert Text and Graphics Type"));
						conversionPreset.TresholdTG = Convert.ToInt32(parser.GetSetting(SectionName, "Convert Monochrome Text Trashold"));
					}

					// Image conversion is enabled on the profile when any of the three conversion
					// kinds is on.
					if(conversionPreset.ConvertHC || conversionPreset.ConvertI || conversionPreset.ConvertTG)
					{
						profile.EnableImageConversion = true;
					}
					else
					{
						profile.EnableImageConversion = false;
					}
				}

				//Hyperlinks and bookmarks
				//Hyperlinks-analyze urls
				profile.EnableLinksDetection = (parser.GetSetting(SectionName, "AnalyzeUrl") != "0");
				// Link options are read only when URL analysis is on. BorderType 1 or 2 turns
				// underlining on, and any other value turns it off.
				if(profile.EnableLinksDetection)
				{
					linksPreset.DetectFileNames = (parser.GetSetting(SectionName, "DetectFiles") != "0");
					linksPreset.CheckFileExists = (parser.GetSetting(SectionName, "CheckFileExists") != "0");
					index = Convert.ToInt32(parser.GetSetting(SectionName, "BorderType"));
					if(index == 1 || index == 2)
					{
						linksPreset.Underline = true;
					}
					else
					{
						linksPreset.Underline = false;
					}
				}

				//Hyperlinks-border options
				linksPreset.OverwriteColor = (parser.GetSetting(SectionName, "UseLinkColor") != "0");
				// Border style, width and colour are read whether or not link detection is on.
				// They go into the content borders preset, and the style number is cast to
				// BorderStyle without range checking.
				contentBordersPreset.BorderStyle = (NovaPDFComponent.BordersComponentNamespace.BorderStyle)Convert.ToInt32(parser.GetSetting(SectionName, "BorderStyle"));
				contentBordersPreset.BorderWidth = Convert.ToDouble(parser.GetSetting(SectionName, "BorderWidth"));
				// FromWin32 reads the integer as a Windows COLORREF, with red in the lowest byte.
				// The "#FF" prefix adds full alpha. For example, 255 becomes R=FF, G=00, B=00,
				// giving "#FFFF0000", and 16711680 gives "#FF0000FF".
				System.Drawing.Color borderColor = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(SectionName, "BorderColor")));
				contentBordersPreset.BorderColor = "#FF" + borderColor.R.ToString("X2") + borderColor.G.ToString("X2") + borderColor.B.ToString("X2");
				// With "UseLinkColor" on, the link colour is the same string just built for the
				// border colour.
				if(linksPreset.OverwriteColor)
				{
					linksPreset.LinkBorderColor = contentBordersPreset.BorderColor;
				}

				//Bookmarks
				profile.EnableBookmarks = (parser.GetSetting(SectionName, "Bookmarks Detection Enabled") != "0");
				// When bookmark detection is off, these four options keep their defaults, but root
				// bookmark and heading definitions are still imported below.
				if(profile.EnableBookmarks)
				{
					bookmarksPreset.AllowMultilineBookmarks = (parser.GetSetting(SectionName, "Bookmarks Allow Multi-Line") != "0");
					bookmarksPreset.MatchBookmarksRegardlessOfLevel = (parser.GetSetting(SectionName, "Bookmarks Match Nodes Regardless of Level") != "0");
					bookmarksPreset.UseLevels = Convert.ToInt32(parser.GetSetting(SectionName, "Bookmarks Number of Levels to Consider"));
					bookmarksPreset.OpenToLevel = Convert.ToInt32(parser.GetSetting(SectionName, "Bookmarks Open up to Level"));
				}

				// The root bookmark is handled separately from the detection switch and needs an
				// exact "1". Its colour uses the same COLORREF-to-"#FFRRGGBB" conversion as the
				// other colours.
				if(parser.GetSetting(SectionName, "Bookmarks Add Root") == "1")
				{
					bookmarksPreset.RootBookmark.Enabled = true;
					bookmarksPreset.RootBookmark.Name = parser.GetSetting(SectionName, "Bookmarks Root Name");
					bookmarksPreset.RootBookmark.Italic = (parser.GetSetting(SectionName, "Bookmarks Display Root Italic") != "0");
					bookmarksPreset.RootBookmark.Bold = (parser.GetSetting(SectionName, "Bookmarks Display Root Bold") != "0");
					System.Drawing.Color rootColor = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(SectionName, "Bookmarks Display Root Color")));
					bookmarksPreset.RootBookmark.Color = "#FF" + rootColor.R.ToString("X2") + rootColor.G.ToString("X2") + rootColor.B.ToString("X2");
				}
				// The heading list is emptied first, so only the imported definitions remain after
				// Default(). definitionNumber runs across all levels rather than restarting per
				// level.
				index = Convert.ToInt32(parser.GetSetting(SectionName, "Bookmark Items Number"));
				bookmarksPreset.HeadingDefinitionList.Clear();
				var definitionNumber = 1;
				for(var levelIndex = 0; levelIndex < index; levelIndex++)
				{
					// Settings keys are one-based ("Heading1_…"), while levelIndex is zero-based.
					// Each level states how many definitions it holds, and each definition is read
					// from keys ending in "_Definition1", "_Definition2" and so on.
					var levelDefinitionCount = Convert.ToInt32(parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Bookmarks Number of Sub-Levels"));
					for(var definitionIndex = 1; definitionIndex <= levelDefinitionCount; definitionIndex++)
					{
						HeadingDefinitionData heading = new HeadingDefinitionData();
						// Names are padded to two digits below 10. For example, levels holding 3
						// and 2 definitions produce Definition01 to Definition05, with heading
						// levels 0, 0, 0, 1, 1.
						heading.Name = definitionNumber < 10 ? "Definition0" + definitionNumber : "Definition" + definitionNumber;
						definitionNumber ++;
						heading.Enabled = parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Definition Enabled") != "0";
						heading.HeadingLevel = levelIndex;
						
						//Detection options
						HeadingDefinitionDetectionOptionsData detectionOptions = new HeadingDefinitionDetectionOptionsData();
						// Each detection criterion has its own switch. The value behind it (font
						// name, bold and italic, size, colour) is read only when the switch is on,
						// so a switched-off criterion keeps the defaults of a new
						// HeadingDefinitionDetectionOptionsData.
						detectionOptions.DetectFont = parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Use Detection Font") != "0";
						if(detectionOptions.DetectFont)
						{
							detectionOptions.FontName = parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Detection Font");
						}
						detectionOptions.DetectStyle = parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Use Detection Style") != "0";
						if(detectionOptions.DetectStyle)
						{
							detectionOptions.DetectBold = parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Detection Style Bold") != "0";
							detectionOptions.DetectItalic = parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Detection Style Italic") != "0";
						}
						detectionOptions.DetectSize = parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Use Detection Size") != "0";
						if(detectionOptions.DetectSize)
						{
							// Size and margin are stored multiplied by 1000, so a stored 12000
							// becomes 12.0 and 500 becomes 0.5.
							detectionOptions.DetectionSize = Convert.ToDouble(parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Detection Size Value")) / 1000;
							detectionOptions.DetectionSizeMargin = Convert.ToDouble(parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Detection Size Pt")) / 1000;
						}
						detectionOptions.DetectColor = parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Use Detection Color") != "0";
						if(detectionOptions.DetectColor)
						{
							// The detection colour uses the same COLORREF conversion, e.g. 65280
							// gives "#FF00FF00".
							System.Drawing.Color color = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Detection Color")));
							detectionOptions.DetectionColor = "#FF" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2");
						}
						heading.DetectionOptions = detectionOptions;

						//Display options
						HeadingDefinitionDisplayOptionsData displayOptions = new HeadingDefinitionDisplayOptionsData();
						// Display options are always read for each definition: bold, italic and a
						// colour converted to "#FFRRGGBB".
						displayOptions.Bold = parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Display Bold") != "0";
						displayOptions.Italic = parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Display Italic") != "0";
						System.Drawing.Color displayColor = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(SectionName, "Heading" + (levelIndex + 1) + "_Definition" + definitionIndex + "_Bookmarks Display Color")));
						displayOptions.Color = "#FF" + displayColor.R.ToString("X2") + displayColor.G.ToString("X2") + displayColor.B.ToString("X2");
						heading.DisplayOptions = displayOptions;

						bookmarksPreset.HeadingDefinitionList.Add(heading);
					}
				}
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string User Password");
                // The user and owner passwords are read and encrypted whether or not an encryption
                // level is enabled below; a null result from ReadString leaves the field at its
                // default.
                ReadString(parser.GetSetting(SectionName, "User Password"), out Pass);
				if (Pass != null)
				{
					securityPreset.UserPassword = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
				}
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string User Password");
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Owner Password");
                ReadString(parser.GetSetting(SectionName, "Owner Password"), out Pass);
				if (Pass != null)
				{
					securityPreset.OwnerPassword = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
				}
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Owner Password");

                //Security
                securityPreset.ModifyAnnotations = (parser.GetSetting(SectionName, "AllowAnnotForms") != "0");
				// Each permission is an independent flag and is read regardless of the encryption
				// level.
				securityPreset.ExtractText = (parser.GetSetting(SectionName, "AllowCopyExtract") != "0");
				securityPreset.AdvancedExtract = (parser.GetSetting(SectionName, "AllowExtractRev3") != "0");
				securityPreset.AdvancedFill = (parser.GetSetting(SectionName, "AllowFillFormsRev3") != "0");
				securityPreset.ModifyDocument = (parser.GetSetting(SectionName, "AllowModify") != "0");
				securityPreset.AssembleDocument = (parser.GetSetting(SectionName, "AllowModPagesRev3") != "0");
				securityPreset.PrintDocument = (parser.GetSetting(SectionName, "AllowPrint") != "0");
				securityPreset.PrintHighResolution = (parser.GetSetting(SectionName, "AllowPrintRev3") != "0");
				// Level 1 selects UP_ACRO_128 and level 2 selects ACRO_128, both turning security
				// on. Any other level turns security off and leaves SelectedEncryptionLevel at its
				// default.
				index = Convert.ToInt32(parser.GetSetting(SectionName, "Level"));
				if(index == 1)
				{
					securityPreset.SelectedEncryptionLevel = EncryptionLevel.UP_ACRO_128;
					profile.EnableSecurity = true;
				}
				else if(index == 2)
				{
					securityPreset.SelectedEncryptionLevel = EncryptionLevel.ACRO_128;
					profile.EnableSecurity = true;
				}
				else
				{
					profile.EnableSecurity = false;
				}

				//Mail
				profile.EnableSendEmails = (parser.GetSetting(SectionName, "Send Email") != "0");
				// All email settings, including the SMTP password, are read only when "Send Email"
				// is not "0". Otherwise the email presets keep their defaults but are still linked
				// and saved below.
				if(profile.EnableSendEmails)
				{
					index = Convert.ToInt32(parser.GetSetting(SectionName, "Email Type"));
					// Types 0, 1 and 2 map to ATTACH, REPLACE_TXT and EMPTY. Any other number
					// keeps the default send action.
					switch(index)
					{
						case 0:
                            sendEmailsPreset.SendAction = NovaPDFComponent.SendEmailsComponentNamespace.SendEmailsAction.ATTACH;
							break;
						case 1:
                            sendEmailsPreset.SendAction = NovaPDFComponent.SendEmailsComponentNamespace.SendEmailsAction.REPLACE_TXT;
							break;
						case 2:
                            sendEmailsPreset.SendAction = NovaPDFComponent.SendEmailsComponentNamespace.SendEmailsAction.EMPTY;
							break;
					}
					emailsPreset.Compress = (parser.GetSetting(SectionName, "Email Compress PDF") != "0");
					recipientsPreset.ToAddress = parser.GetSetting(SectionName, "Email To Address");
					recipientsPreset.CCAddress = parser.GetSetting(SectionName, "Email CC Address");
					recipientsPreset.BCCAddress = parser.GetSetting(SectionName, "Email BCC Address");
					emailsPreset.Subject = parser.GetSetting(SectionName, "Email Subject");
					emailsPreset.Body = parser.GetSetting(SectionName, "Email Body");
					recipientsPreset.FromAddress = parser.GetSetting(SectionName, "Email From Address");
					smtpPreset.Server = parser.GetSetting(SectionName, "Email SMTP Server");
					// The SMTP port is parsed with Convert.ToInt32 without a try block, so a
					// non-numeric port aborts the import.
					smtpPreset.Port = Convert.ToInt32(parser.GetSetting(SectionName, "Email SMTP Port"));
					smtpPreset.Account = parser.GetSetting(SectionName, "Email SMTP User");
					smtpPreset.AuthenticationRequired = (parser.GetSetting(SectionName, "Email SMTP Authentification") != "0");
					smtpPreset.RequiresSSL = (parser.GetSetting(SectionName, "Email SMTP SSL") != "0");
					
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Email SMTP Password");
                    ReadString(parser.GetSetting(SectionName, "Email SMTP Password"), out Pass);
					if (Pass != null)
					{
						smtpPreset.Password = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
					}
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Email SMTP Password");

                    emailsPreset.LookupAddress = (parser.GetSetting(SectionName, "Email Lookup Address") != "0");
					emailsPreset.DeletePDF= (parser.GetSetting(SectionName, "Email Delete PDF") != "0");
					emailsPreset.AttachPDF = (parser.GetSetting(SectionName, "Email Attach PDF") != "0");
					emailsPreset.AttachOtherFiles= (parser.GetSetting(SectionName, "Email Attach Other") != "0");
					string changeZipExtension = parser.GetSetting(SectionName, "Email Change Zip Extension");
					// A null value means the setting is absent. In that case the extension change
					// is turned off and the extension text cleared rather than read from the
					// section.
					if(changeZipExtension == null)
					{
						emailsPreset.ChangeExtension = false;
						emailsPreset.ExtensionText = string.Empty;
					}
					else{
						emailsPreset.ChangeExtension = (changeZipExtension != "0");
						emailsPreset.ExtensionText = parser.GetSetting(SectionName, "Email Change To Extension");
					}

					emailsPreset.OtherFiles = parser.GetSetting(SectionName, "Email Other Attachment");
				}

				//Overlays
				overlayPreset.OverlayFile = parser.GetSetting(SectionName, "Overlay File Name");
				// Overlay file, location and credentials are filled for every profile, but the
				// preset is saved and linked only when "Enable Overlay" is exactly "1".
				overlayPreset.Location = location;
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Overlay Password");
                ReadString(parser.GetSetting(SectionName, "Overlay Password"), out Pass);
				if (Pass != null)
				{
					overlayPreset.OverlayPassword = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
				}
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Overlay Password");

                overlayPreset.UserName = parser.GetSetting(SectionName, "Overlay Net User Name");

                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Overlay Net Password");
                ReadString(parser.GetSetting(SectionName, "Overlay Net Password"), out Pass);
				if (Pass != null)
				{
					overlayPreset.Password = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
				}
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Overlay Net Password");

                // The repeat type is copied as a plain integer.
                overlayPreset.OverlayRepeat = Convert.ToInt32(parser.GetSetting(SectionName, "Overlay Repeat Type"));
				if (parser.GetSetting(SectionName, "Enable Overlay") == "1")
				{
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving Overlay layout preset");
                    // The overlay preset is saved before its layout preset is created and attached
                    // with AddReference further down.
                    NovaUtil.Instance.SavePreset(overlayPreset);
					//Layout for overlay
					var layoutPreset = new NovaPDFComponent.LayoutComponentNamespace.LayoutsPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, IsTemporary = true, Creator = profile.Creator, Id = Guid.NewGuid() };
					// The overlay layout is anchored left, right and top at offset 0 and uses the
					// page size of the section. Its width and height are not set here, so they
					// keep their Default() values.
					layoutPreset.Default();
					layoutPreset.FormWidth = Convert.ToDouble(parser.GetSetting(SectionName, "Page Width"));
					layoutPreset.FormHeight = Convert.ToDouble(parser.GetSetting(SectionName, "Page Height"));
					layoutPreset.LeftAnchor.IsUsed = true;
					layoutPreset.RightAnchor.IsUsed = true;
					layoutPreset.TopAnchor.IsUsed = true;
					layoutPreset.BottomAnchor.IsUsed = false;
					layoutPreset.HorizontalAnchor.IsUsed = false;
					layoutPreset.VerticalAnchor.IsUsed = false;
					layoutPreset.LeftAnchor.Offset = 0;
					layoutPreset.RightAnchor.Offset = 0;
					layoutPreset.TopAnchor.Offset = 0;
					layoutPreset.XStretching = 1.0;
					layoutPreset.YStretching = 1.0;
					layoutPreset.AllowStretching = false;
					layoutPreset.RotationXStretching = 1.0;
					layoutPreset.RotationYStretching = 1.0;
					// Takes the current stacking value and advances it by 5, so later layers get
					// higher values than earlier ones.
					layoutPreset.ZIndex = overlayZindex;
					overlayZindex += 5;
					// References holds a list per key. The first preset under a key is registered
					// with AddReference, and later ones are appended to the existing list.
					if (!profile.References.ContainsKey("overlay"))
					{
						profile.AddReference("overlay", overlayPreset);
					}
					else
					{
						profile.References["overlay"].Add(overlayPreset);
					}

                    overlayPreset.AddReference("layout", layoutPreset);
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after saving Overlay layout preset");
                }

                //Digital Signature
                if (Convert.ToInt32(parser.GetSetting(SectionName, "Signature Certificate Type")) == 1)
				{
					// Certificate type 1 selects a certificate from the system store; any other
					// value, including 0 or a null setting, selects a certificate file.
					signaturePreset.CertificateType = CertificateType.SYSTEM;
				}
				else
				{
					signaturePreset.CertificateType = CertificateType.FILE;
				}

				// Issuer, recipient and subject are stored for every profile, whichever
				// certificate type was chosen.
				signaturePreset.SystemCertificateData.IssuedBy = parser.GetSetting(SectionName, "Signature Cert IssuedBy");
				signaturePreset.SystemCertificateData.IssuedTo = parser.GetSetting(SectionName, "Signature Cert IssuedTo");
				signaturePreset.SystemCertificateData.Subject = parser.GetSetting(SectionName, "Signature Cert Subject");
				// Year, month, day, hour and minute are combined with 0 seconds. A missing number
				// or an invalid combination, such as month 13, throws and is swallowed, leaving
				// ExpirationDate at its default.
				try
				{
                    signaturePreset.SystemCertificateData.ExpirationDate = new DateTime(Convert.ToInt32(parser.GetSetting(SectionName, "Signature Cert Expire Year")),
						Convert.ToInt32(parser.GetSetting(SectionName, "Signature Cert Expire Month")),
                        Convert.ToInt32(parser.GetSetting(SectionName, "Signature Cert Expire Day")),
						Convert.ToInt32(parser.GetSetting(SectionName, "Signature Cert Expire Hour")),
						Convert.ToInt32(parser.GetSetting(SectionName, "Signature Cert Expire Minute")),
                        0);
				}
				catch
				{

				}
				
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Signature Cert Password");
                // The file-certificate password and the folder password are imported whatever the
                // certificate type; a null result from ReadString leaves the field at its default.
                ReadString(parser.GetSetting(SectionName, "Signature Cert Password"), out Pass);
				if (Pass != null)
				{
					signaturePreset.FileCertificateData.CertificatePassword = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
				}
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting Signature Cert Password");
                signaturePreset.FileCertificateData.FolderUserName = parser.GetSetting(SectionName, "Signature Cert Net User");
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Signature Cert Net Password");
                ReadString(parser.GetSetting(SectionName, "Signature Cert Net Password"), out Pass);
				if (Pass != null)
				{
					signaturePreset.FileCertificateData.FolderPassword = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
				}
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Signature Cert Net Password");
                signaturePreset.FileCertificateData.CertificateFile = parser.GetSetting(SectionName, "Signature File Name");
				// Location is first set to the enum's name, such as "LOCAL" or "FOLDER". It is
				// replaced by the "Signature Location" text only when the signing location is
				// shown.
				signaturePreset.Location = location.ToString();
				signaturePreset.ShowGraphicalName = (parser.GetSetting(SectionName, "Signature Show Graphic Name") != "0");
				signaturePreset.ShowGraphicalImage = (parser.GetSetting(SectionName, "Signature Show Graphic Image") != "0");
				if(signaturePreset.ShowGraphicalName)
				{
					try
					{
                        // The friendly name is the text between the first '=' and the next ','.
                        // For example, "CN=Jane, O=Org" gives "Jane". A subject without '=' throws
                        // here, the exception is swallowed and FriendlyName keeps its prior value.
                        signaturePreset.SystemCertificateData.FriendlyName = signaturePreset.SystemCertificateData.Subject.Split('=')[1].Split(',')[0];
					}
					catch
					{}
				}
				signaturePreset.ImageFileName = parser.GetSetting(SectionName, "Signature Image File Name");
				signaturePreset.ImageLocation = location;
				signaturePreset.ImageUserName = parser.GetSetting(SectionName, "Signature Image Net User");
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string Signature Image Net Password");
                ReadString(parser.GetSetting(SectionName, "Signature Image Net Password"), out Pass);
				if (Pass != null)
				{
					signaturePreset.ImagePassword = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
				}
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string Signature Image Net Password");
                signaturePreset.KeepAspectRatio = (parser.GetSetting(SectionName, "Signature Image Keep Ratio") != "0");
				// Image and name opacity are copied as integers. The name colour uses the same
				// COLORREF conversion as the other colours.
				signaturePreset.ImageOpacity = Convert.ToInt32(parser.GetSetting(SectionName, "Signature Image Opacity"));
				signaturePreset.NameOpacity = Convert.ToInt32(parser.GetSetting(SectionName, "Signature Name Opacity"));
				System.Drawing.Color sigColor = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(SectionName, "Signature Font Color")));
				signaturePreset.NameColor = "#FF" + sigColor.R.ToString("X2") + sigColor.G.ToString("X2") + sigColor.B.ToString("X2");
				// Location, reason, contact info and custom font size are read only when their
				// "show" or "use" switch is on; otherwise they keep their defaults.
				signaturePreset.ShowCertificateName = (parser.GetSetting(SectionName, "Signature Show Name") != "0");
				signaturePreset.ShowSigningDate = (parser.GetSetting(SectionName, "Signature Show Date") != "0");
				signaturePreset.ShowSigningLocation = (parser.GetSetting(SectionName, "Signature Show Location") != "0");
				if(signaturePreset.ShowSigningLocation)
				{
					signaturePreset.Location = parser.GetSetting(SectionName, "Signature Location");
				}
				signaturePreset.ShowSigningReason = (parser.GetSetting(SectionName, "Signature Show Reason") != "0");
				if(signaturePreset.ShowSigningReason)
				{
					signaturePreset.Reason = parser.GetSetting(SectionName, "Signature Reason");
				}
				signaturePreset.ShowCertificateLabels = (parser.GetSetting(SectionName, "Signature Show Label") != "0");
				signaturePreset.ShowCertificateDetails = (parser.GetSetting(SectionName, "Signature Show Dist Name") != "0");
				signaturePreset.ShowContactInfo = (parser.GetSetting(SectionName, "Signature Show Contact Info") != "0");
				if(signaturePreset.ShowContactInfo)
				{
					signaturePreset.ContactInfo = parser.GetSetting(SectionName, "Signature Contact Info");
				}
				signaturePreset.UseCustomFontSize = (parser.GetSetting(SectionName, "Signature Use Font Size") != "0");
				if(signaturePreset.UseCustomFontSize)
				{
					signaturePreset.CustomFontSize = Convert.ToDouble(parser.GetSetting(SectionName, "Signature Font Size"));
				}
				signaturePreset.View = (parser.GetSetting(SectionName, "Signature Visible View") != "0");
				signaturePreset.Print = (parser.GetSetting(SectionName, "Signature Visible Print") != "0");
				signaturePreset.Export = (parser.GetSetting(SectionName, "Signature Visible Export") != "0");
				// Only an exact "1" enables the signature. A disabled signature preset is filled
				// in but neither saved nor linked to the profile.
				if (parser.GetSetting(SectionName, "Enable Signatures") == "1")
				{
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving Signature layout preset");
                    NovaUtil.Instance.SavePreset(signaturePreset);
					//Layout for signature
					var layoutPreset = new NovaPDFComponent.LayoutComponentNamespace.LayoutsPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), IsTemporary = true };
					layoutPreset.Default();
					layoutPreset.FormWidth = Convert.ToDouble(parser.GetSetting(SectionName, "Page Width"));
					layoutPreset.FormHeight = Convert.ToDouble(parser.GetSetting(SectionName, "Page Height"));
					// Width and height are stored as fractions of the page. For example, a
					// signature width of 500 on a page width of 2000 gives 0.25. Bounding,
					// original and current size share that value.
					layoutPreset.BoundingWidth = layoutPreset.OriginalWidth = layoutPreset.Width = Convert.ToInt32(parser.GetSetting(SectionName, "Signature Width")) / layoutPreset.FormWidth;
					layoutPreset.BoundingHeight = layoutPreset.OriginalHeight = layoutPreset.Height = Convert.ToInt32(parser.GetSetting(SectionName, "Signature Height")) / layoutPreset.FormHeight;
					layoutPreset.LeftAnchor.IsUsed = true;
					layoutPreset.RightAnchor.IsUsed = false;
					layoutPreset.TopAnchor.IsUsed = true;
					layoutPreset.BottomAnchor.IsUsed = false;
					layoutPreset.HorizontalAnchor.IsUsed = false;
					layoutPreset.VerticalAnchor.IsUsed = false;
					layoutPreset.LeftAnchor.Offset = 0;
					layoutPreset.RightAnchor.Offset = 0;
					layoutPreset.TopAnchor.Offset = 0;
					layoutPreset.XStretching = 1.0;
					layoutPreset.YStretching = 1.0;
					layoutPreset.AllowStretching = false;
					layoutPreset.RotationXStretching = 1.0;
					layoutPreset.RotationYStretching = 1.0;
					// 1 signs the last page, 2 signs the page range from "Signature Sign Page",
					// and any other value signs the first page. AllPages is cleared first so that
					// only one of these choices is active.
					int signOnIndex = Convert.ToInt32(parser.GetSetting(SectionName, "Signature Sign On"));
					layoutPreset.AllPages = false;
					if (signOnIndex == 1)
					{
						layoutPreset.LastPage = true;
					}
					else if (signOnIndex == 2)
					{
						layoutPreset.Pages = true;
						layoutPreset.RangePages = parser.GetSetting(SectionName, "Signature Sign Page");
					}
					else
					{
						layoutPreset.FirstPage = true;
					}
					// Same list-per-key registration as for overlays. Signature layouts take no
					// stacking value from overlayZindex.
					if (!profile.References.ContainsKey("signature"))
					{
						profile.AddReference("signature", signaturePreset);
					}
					else
					{
						profile.References["signature"].Add(signaturePreset);
					}

                    signaturePreset.AddReference("layout", layoutPreset);
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after saving Signature layout preset");
				}

				//Version
				profile.PDFVersion = (PDFVersionListIndex)(Convert.ToInt32(parser.GetSetting(SectionName, "PDFVersion")) - 3);
				// The PDF version just above is the stored number minus 3, cast to
				// PDFVersionListIndex, so a stored 7 becomes index 4. PDF/A is set to A1B only
				// when compliance is on; otherwise PDFAVersion keeps its default.
				profile.PDFARGB = (parser.GetSetting(SectionName, "PDFA1BCompliant") != "0");
				if (profile.PDFARGB)
				{
					profile.PDFAVersion = PDFAVersion.A1B;
				}
				
				//Advanced options
				advancedOptionsPreset.SilentPrint = (parser.GetSetting(SectionName, "SilentPrint") != "0");
				
				//Text Watermarks
				int textWMNo = Convert.ToInt32(parser.GetSetting(SectionName, "Number of Text Watermarks"));
				// Watermark keys are zero-based ("TextWM0_…"). A count of 0 or a null setting
				// skips the loop.
				for(int twmIndex = 0; twmIndex < textWMNo; twmIndex ++)
				{
					var preset = new NovaPDFComponent.TextWatermarksComponentNamespace.TextWatermarksPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
					preset.Default();
					preset.Metadata.Name = parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Name");
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Reading text watermark preset with name " + preset.Metadata.Name);
                    preset.WatermarkText = parser.GetSetting (SectionName, "TextWM" + twmIndex + "_Text");
					preset.FontName = parser.GetSetting (SectionName, "TextWM" + twmIndex + "_Font");
					// Font size is stored multiplied by 1000, so 36000 becomes 36.0. The font type
					// number is cast to NovaUtil.FontType without range checking.
					preset.FontSize = Convert.ToDouble(parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Size")) / 1000;
					preset.FontType = (NovaPDFUtils.NovaUtil.FontType)(Convert.ToInt32(parser.GetSetting (SectionName, "TextWM" + twmIndex + "_FontType")));
					preset.Bold = (parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Bold") != "0");
					preset.Italic = (parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Italic") != "0");
					preset.Outline = (parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Outline") != "0");
					preset.Opacity = Convert.ToInt32(parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Opacity"));
					System.Drawing.Color wmColor = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Color")));
					preset.Color = "#FF" + wmColor.R.ToString("X2") + wmColor.G.ToString("X2") + wmColor.B.ToString("X2");
					preset.View = (parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Watermark Visible View") != "0");
					preset.Print = (parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Watermark Visible Print") != "0");
					preset.Export = (parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Watermark Visible Export") != "0");
					// A text watermark is saved and linked only when both its own "_Visible" and
					// the profile's "Enable Watermarks" are exactly "1". Otherwise the preset
					// built above is dropped.
					if (parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Visible") == "1" && parser.GetSetting(SectionName, "Enable Watermarks") == "1")
					{
                        Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving text watermark preset with name " + preset.Metadata.Name);
                        NovaUtil.Instance.SavePreset(preset);
						//Layout
						var layoutPreset = new NovaPDFComponent.LayoutComponentNamespace.LayoutsPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), IsTemporary = true };
						layoutPreset.Default();
						layoutPreset.FormWidth = Convert.ToDouble(parser.GetSetting(SectionName, "Page Width"));
						layoutPreset.FormHeight = Convert.ToDouble(parser.GetSetting(SectionName, "Page Height"));
						// Rotation is stored in degrees and converted to radians, e.g. 45 becomes
						// about 0.785 and 90 becomes about 1.571.
						layoutPreset.Rotation = Convert.ToDouble(parser.GetSetting(SectionName, "TextWM" + twmIndex + "_Rotation")) * Math.PI / 180;
						layoutPreset.LeftAnchor.IsUsed = true;
						layoutPreset.RightAnchor.IsUsed = false;
						layoutPreset.TopAnchor.IsUsed = true;
						layoutPreset.BottomAnchor.IsUsed = false;
						layoutPreset.HorizontalAnchor.IsUsed = false;
						layoutPreset.VerticalAnchor.IsUsed = false;
						layoutPreset.LeftAnchor.Offset = 0;
						layoutPreset.RightAnchor.Offset = 0;
						layoutPreset.TopAnchor.Offset = 0;
						layoutPreset.XStretching = 1.0;
						layoutPreset.YStretching = 1.0;
						layoutPreset.AllowStretching = false;
						layoutPreset.RotationXStretching = 1.0;
						layoutPreset.RotationYStretching = 1.0;
						// Text watermarks continue the same stacking sequence as overlays, so they
						// stack above any overlay saved earlier.
						layoutPreset.ZIndex = overlayZindex;
						overlayZindex += 5;
						if (!profile.References.ContainsKey("text watermark"))
						{
							profile.AddReference("text watermark", preset);
						}
						else
						{
							profile.References["text watermark"].Add(preset);
						}

                        preset.AddReference("layout", layoutPreset);
                        Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after saving text watermark preset with name " + preset.Metadata.Name);
                    }
                }

				//Image watermarks
				int imageWMNo = Convert.ToInt32(parser.GetSetting(SectionName, "Number of Image Watermarks"));
				// Image watermarks use zero-based "ImageWM<n>_" keys, and their count comes from
				// "Number of Image Watermarks".
				for (int imageWMIndex = 0; imageWMIndex < imageWMNo; imageWMIndex++)
				{
					var preset = new NovaPDFComponent.ImageWatermarksComponentNamespace.ImageWatermarksPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid() };
					preset.Default();
					preset.Metadata.Name = parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Name");
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: Reading image watermark preset with name " + preset.Metadata.Name);
                    preset.ImageFile = parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_File");
					// Image watermarks share the profile-wide location and get their own network
					// user and encrypted password.
					preset.Location = location;
					preset.UserName = parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Net User Name");
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before reading string ImageWM" + imageWMIndex + "_Password");
                    ReadString(parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Password"), out Pass);
					if (Pass != null)
					{
						preset.Password = NovaCryptUtil.EncryptString(Pass, EncryptionKey);
					}
                    Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after reading and encrypting string ImageWM" + imageWMIndex + "_Password");
                    // The transparent colour is read only when transparency is on. Colour
                    // variation and opacity are copied as integers in every case.
                    preset.Transparency = (parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Enable Transparent Color") != "0");
					if(preset.Transparency)
					{
						System.Drawing.Color transparentColor = System.Drawing.ColorTranslator.FromWin32(Convert.ToInt32(parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Color")));
						preset.TransparentColor = "#FF" + transparentColor.R.ToString("X2") + transparentColor.G.ToString("X2") + transparentColor.B.ToString("X2");
					}
					preset.ColorVariation = Convert.ToInt32(parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Color variation"));
					preset.Opacity = Convert.ToInt32(parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Opacity"));
					preset.View = (parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Watermark Visible View") != "0");
					preset.Print = (parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Watermark Visible Print") != "0");
					preset.Export = (parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Watermark Visible Export") != "0");
					// As with text watermarks, both the watermark's own "_Visible" and the
					// profile's "Enable Watermarks" must be exactly "1" for it to be saved and
					// linked.
					if (parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Visible") == "1" && parser.GetSetting(SectionName, "Enable Watermarks") == "1")
					{
                        Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving image watermark preset with name " + preset.Metadata.Name);
                        NovaUtil.Instance.SavePreset(preset);
						//Layout
						var layoutPreset = new NovaPDFComponent.LayoutComponentNamespace.LayoutsPreset() { IsDefault = false, IsPrivate = profile.IsPrivate, Creator = profile.Creator, Id = Guid.NewGuid(), IsTemporary = true };
						layoutPreset.Default();
						// Both the initial and the current form size are set from the page size.
						// Width and height below are then expressed as fractions of that form.
						layoutPreset.InitialFormWidth = layoutPreset.FormWidth = Convert.ToDouble(parser.GetSetting(SectionName, "Page Width"));
						layoutPreset.InitialFormHeight = layoutPreset.FormHeight = Convert.ToDouble(parser.GetSetting(SectionName, "Page Height"));
						// For example, a stored width of 50000 on a page width of 200000 gives
						// 0.25.
						layoutPreset.Width = Convert.ToInt32(parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Width")) / layoutPreset.FormWidth;
						layoutPreset.Height = Convert.ToInt32(parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Height")) / layoutPreset.FormHeight;
						layoutPreset.Rotation = Convert.ToDouble(parser.GetSetting(SectionName, "ImageWM" + imageWMIndex + "_Rotation")) * Math.PI / 180;
                        Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before getting image watermark size");
                        // GetImageWatermark is given the preset after its file, location and
                        // credentials are filled in. The Width and Height of the returned object
                        // are passed through DIPToMillimeters and multiplied by 1000 to give the
                        // original size.
                        var bi = this.GetImageWatermark(preset);
                        layoutPreset.OriginalHeight = 1000 * NovaPDFComponent.LayoutComponentNamespace.Convertors.DIPToMillimeters(bi.Height);
                        layoutPreset.OriginalWidth = 1000 * NovaPDFComponent.LayoutComponentNamespace.Convertors.DIPToMillimeters(bi.Width);

                        // Since Width was divided by FormWidth, multiplying back gives the stored
                        // width over the original width. For example, 50000 over an original width
                        // of 25000 gives a horizontal scale of 2.0. Entry 3 holds the vertical
                        // scale the same way.
                        layoutPreset.ScaleValues[0] = layoutPreset.Width * layoutPreset.FormWidth / layoutPreset.OriginalWidth;
                        layoutPreset.ScaleValues[3] = layoutPreset.Height * layoutPreset.FormHeight / layoutPreset.OriginalHeight;

                        layoutPreset.LeftAnchor.IsUsed = true;
						layoutPreset.RightAnchor.IsUsed = false;
						layoutPreset.TopAnchor.IsUsed = true;
						layoutPreset.BottomAnchor.IsUsed = false;
						layoutPreset.HorizontalAnchor.IsUsed = false;
						layoutPreset.VerticalAnchor.IsUsed = false;
						layoutPreset.LeftAnchor.Offset = 0;
						layoutPreset.RightAnchor.Offset = 0;
						layoutPreset.TopAnchor.Offset = 0;
                        // These formulas give the size of the rotated rectangle in page units,
                        // normalised back to page fractions. At rotation 0, BoundingWidth equals
                        // Width. At 90°, BoundingWidth becomes Height × PageHeight / PageWidth,
                        // because the sides swap.
                        layoutPreset.BoundingWidth = (Math.Abs(Math.Cos(layoutPreset.Rotation)) * layoutPreset.Width * LayoutEditorControl.PageWidth + Math.Abs(Math.Sin(layoutPreset.Rotation)) * layoutPreset.Height * LayoutEditorControl.PageHeight) / LayoutEditorControl.PageWidth;
                        layoutPreset.BoundingHeight = (Math.Abs(Math.Sin(layoutPreset.Rotation)) * layoutPreset.Width * LayoutEditorControl.PageWidth + Math.Abs(Math.Cos(layoutPreset.Rotation)) * layoutPreset.Height * LayoutEditorControl.PageHeight) / LayoutEditorControl.PageHeight;
                        // The initial bounding size is the image's original size converted from
                        // form units to the layout editor's page units, stored in both the initial
                        // and temporary fields.
                        layoutPreset.TempInitialBoundingHeight = layoutPreset.InitialBoundingHeight = layoutPreset.OriginalHeight * LayoutEditorControl.PageHeight / layoutPreset.FormHeight;
						layoutPreset.TempInitialBoundingWidth = layoutPreset.InitialBoundingWidth = layoutPreset.OriginalWidth * LayoutEditorControl.PageWidth / layoutPreset.FormWidth;
                        layoutPreset.XStretching = 1.0;
						layoutPreset.YStretching = 1.0;
						layoutPreset.AllowStretching = false;
						layoutPreset.RotationXStretching = 1.0;
						layoutPreset.RotationYStretching = 1.0;
						// Image watermarks also take the next stacking value and advance it by 5.
						layoutPreset.ZIndex = overlayZindex;
						overlayZindex += 5;
						if (!profile.References.ContainsKey("image watermark"))
						{
							profile.AddReference("image watermark", preset);
						}
						else
						{
							profile.References["image watermark"].Add(preset);
						}

						preset.AddReference("layout", layoutPreset);
                        Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: after saving image watermark preset with name " + preset.Metadata.Name);
                    }
                }

				//References and save

				linksPreset.AddReference("border", bordersPreset);
                // Builds the preset graph for this profile. The links preset owns a border;
                // send-emails owns SMTP, template and recipients; the profile owns every component
                // preset. This happens after all settings are filled so each linked preset carries
                // its imported values.
                sendEmailsPreset.AddReference("smtp", smtpPreset);
                sendEmailsPreset.AddReference("email template", emailsPreset);
                sendEmailsPreset.AddReference("email recipient", recipientsPreset);
                // Each of these keys is new on this freshly created profile, so AddReference is
                // used directly. Only overlay, signature and watermark keys needed the
                // contains-check earlier.
                profile.AddReference("link", linksPreset);
                profile.AddReference("send email", sendEmailsPreset);
                profile.AddReference("viewer option", viewerPreset);
                profile.AddReference("after save action", afterSavePreset);
                profile.AddReference("advanced option", advancedOptionsPreset);
                profile.AddReference("content compression", compressPreset);
                profile.AddReference("document info", infoPreset);
                profile.AddReference("image conversion", conversionPreset);
                profile.AddReference("image downsampling", downsamplingPreset);
                profile.AddReference("save option", savePreset);
                profile.AddReference("security", securityPreset);
                profile.AddReference("font", fontsPreset);
                profile.AddReference("bookmark", bookmarksPreset);
                profile.AddReference("content", contentPreset);
                // The content chain runs profile → content → layout → border, so the hyperlink
                // border settings sit below the content layout.
                contentPreset.AddReference("layout", contentLayoutPreset);
                contentLayoutPreset.AddReference("border", contentBordersPreset);
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving all presets for profile " + SectionName.Key);
                // The presets are saved leaves first: SMTP, borders, template and recipients come
                // before the links and send-emails presets that reference them, and both of those
                // use the overload with true.
                NovaUtil.Instance.SavePreset(smtpPreset);
                NovaUtil.Instance.SavePreset(bordersPreset);
                NovaUtil.Instance.SavePreset(emailsPreset);
                NovaUtil.Instance.SavePreset(recipientsPreset);
                NovaUtil.Instance.SavePreset(linksPreset, true);
                NovaUtil.Instance.SavePreset(sendEmailsPreset, true);
                // The component presets referenced directly by the profile are saved one by one
                // before the profile itself.
                NovaUtil.Instance.SavePreset(viewerPreset);
                NovaUtil.Instance.SavePreset(afterSavePreset);
                NovaUtil.Instance.SavePreset(advancedOptionsPreset);
                NovaUtil.Instance.SavePreset(compressPreset);
                NovaUtil.Instance.SavePreset(infoPreset);
                NovaUtil.Instance.SavePreset(conversionPreset);
                NovaUtil.Instance.SavePreset(downsamplingPreset);
                NovaUtil.Instance.SavePreset(savePreset);
                NovaUtil.Instance.SavePreset(securityPreset);
                NovaUtil.Instance.SavePreset(fontsPreset);
                NovaUtil.Instance.SavePreset(bookmarksPreset);
                NovaUtil.Instance.SavePreset(contentBordersPreset);
                // The profile is saved last, after every preset it references in this section,
                // again with the true overload.
                NovaUtil.Instance.SavePreset(profile, true);
                // Marks the end of one profile's import in the log before the loop moves to the
                // next section.
                Utils.WriteLog(Utils.LogClient, Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "ReadProfiles: before saving all presets and profile " + SectionName.Key);
            }
		}
	}
}
