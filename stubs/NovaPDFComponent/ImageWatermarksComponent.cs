// Stand-in for NovaPDFComponent's ImageWatermarks component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.ImageWatermarksComponentNamespace
{
    public class ImageWatermarksComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{99B8925D-D157-498A-B5F9-2D4B19116995}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(ImageWatermarksPreset);
        }
    }

    public class ImageWatermarksPreset : Preset
    {
        public ImageWatermarksPreset()
        {
        }

        public ImageWatermarksPreset(ImageWatermarksPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return ImageWatermarksComponent.ComponentGuid; }
        }

        public string ImageFile { get; set; }

        public NovaPDFUtils.NovaUtil.LocationType Location { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool Transparency { get; set; }

        public string TransparentColor { get; set; }

        public int ColorVariation { get; set; }

        public int Opacity { get; set; }

        public bool View { get; set; }

        public bool Print { get; set; }

        public bool Export { get; set; }
    }
}
