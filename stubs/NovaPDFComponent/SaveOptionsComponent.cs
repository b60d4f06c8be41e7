// Stand-in for NovaPDFComponent's SaveOptions component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.SaveOptionsComponentNamespace
{
    public class SaveOptionsComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{AFE54160-FCE4-4A73-A043-79694210D79C}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(SaveOptionsPreset);
        }
    }

    public class SaveOptionsPreset : Preset
    {
        public SaveOptionsPreset()
        {
        }

        public SaveOptionsPreset(SaveOptionsPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return SaveOptionsComponent.ComponentGuid; }
        }

        public PromptSaveDialogTypes PromptSaveType { get; set; }

        public FileExistsActionTypes FileExistsAction { get; set; }

        public string FileName { get; set; }

        public string SelectedFolder { get; set; }

        public int SelectedFolderType { get; set; }

        public string PDFPassword { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public NovaPDFUtils.NovaUtil.LocationType Location { get; set; }
    }

    public enum PromptSaveDialogTypes { NONE, STD, ADV }
    public enum FileExistsActionTypes { NEW, OVERWRITE, APPEND, PROMPT, KEEPSOURCE, REPLACESOURCE, SKIP }
}
