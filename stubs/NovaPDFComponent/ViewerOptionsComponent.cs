// Stand-in for NovaPDFComponent's ViewerOptions component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.ViewerOptionsComponentNamespace
{
    public class ViewerOptionsComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{41C10DE4-071D-457D-99DF-C8EBFD724226}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(ViewerOptionsPreset);
        }
    }

    public class ViewerOptionsPreset : Preset
    {
        public ViewerOptionsPreset()
        {
        }

        public ViewerOptionsPreset(ViewerOptionsPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return ViewerOptionsComponent.ComponentGuid; }
        }

        public PageLayoutType PageLayout { get; set; }

        public PageScalingType PageScaling { get; set; }

        public PageModeType PageMode { get; set; }

        public bool StartPage { get; set; }

        public int PageNumber { get; set; }

        public ZoomType Zoom { get; set; }
    }

    public enum PageLayoutType { SINGLE_PAGE, ONE_COLUMN, TWO_COLUMNS_LEFT, TWO_COLUMNS_RIGHT }
    public enum PageScalingType { NONE, APP_DEFAULT }
    public enum PageModeType { USE_NONE, USE_BOOKMARKS, USE_ATTACHMENT, USE_LAYERS }
    public enum ZoomType { PAGE_NOROTATE, FITTO_WIDTH, FITTO_HEIGHT, PAGE_FIT, PAGE_25, PAGE_50, PAGE_75, PAGE_100, PAGE_150, PAGE_200, PAGE_300, PAGE_400 }
}
