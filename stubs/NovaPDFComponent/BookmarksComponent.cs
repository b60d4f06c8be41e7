// Stand-in for NovaPDFComponent's Bookmarks component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.BookmarksComponentNamespace
{
    public class BookmarksComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{0979B49E-4181-4044-885B-39B52BF3B694}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(BookmarksPreset);
        }
    }

    public class BookmarksPreset : Preset
    {
        public BookmarksPreset()
        {
            RootBookmark = new RootBookmarkData();
            HeadingDefinitionList = new List<HeadingDefinitionData>();
        }

        /// <summary>
        /// This does not run the parameterless constructor, so RootBookmark and
        /// HeadingDefinitionList stay null unless Preset's constructor sets them.
        /// </summary>
        public BookmarksPreset(BookmarksPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return BookmarksComponent.ComponentGuid; }
        }

        public bool AllowMultilineBookmarks { get; set; }

        public bool MatchBookmarksRegardlessOfLevel { get; set; }

        public int UseLevels { get; set; }

        public int OpenToLevel { get; set; }

        public RootBookmarkData RootBookmark { get; set; }

        public List<HeadingDefinitionData> HeadingDefinitionList { get; set; }
    }

    public class RootBookmarkData
    {
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public bool Italic { get; set; }
        public bool Bold { get; set; }
        public string Color { get; set; }
    }

    public class HeadingDefinitionData
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public int HeadingLevel { get; set; }
        public HeadingDefinitionDetectionOptionsData DetectionOptions { get; set; }
        public HeadingDefinitionDisplayOptionsData DisplayOptions { get; set; }
    }

    public class HeadingDefinitionDetectionOptionsData
    {
        public bool DetectFont { get; set; }
        public string FontName { get; set; }
        public bool DetectStyle { get; set; }
        public bool DetectBold { get; set; }
        public bool DetectItalic { get; set; }
        public bool DetectSize { get; set; }
        public double DetectionSize { get; set; }
        public double DetectionSizeMargin { get; set; }
        public bool DetectColor { get; set; }
        public string DetectionColor { get; set; }
    }

    public class HeadingDefinitionDisplayOptionsData
    {
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public string Color { get; set; }
    }
}
