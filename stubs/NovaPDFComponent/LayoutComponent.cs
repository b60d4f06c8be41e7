// Stand-in for NovaPDFComponent's Layout component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.LayoutComponentNamespace
{
    public class LayoutComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{6A75C3BA-38B0-4ed4-97B1-8610CFE74BAC}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(LayoutsPreset);
        }
    }

    public class LayoutsPreset : Preset
    {
        public LayoutsPreset()
        {
            ScaleValues = new double[] { 1, 0, 0, 1 };
            LeftAnchor = new Anchor();
            RightAnchor = new Anchor();
            TopAnchor = new Anchor();
            BottomAnchor = new Anchor();
            HorizontalAnchor = new Anchor();
            VerticalAnchor = new Anchor();
        }

        public LayoutsPreset(LayoutsPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return LayoutComponent.ComponentGuid; }
        }

        public double FormWidth { get; set; }

        public double FormHeight { get; set; }

        public double InitialFormWidth { get; set; }

        public double InitialFormHeight { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double OriginalWidth { get; set; }

        public double OriginalHeight { get; set; }

        public double BoundingWidth { get; set; }

        public double BoundingHeight { get; set; }

        public double InitialBoundingWidth { get; set; }

        public double InitialBoundingHeight { get; set; }

        public double TempInitialBoundingWidth { get; set; }

        public double TempInitialBoundingHeight { get; set; }

        public double Rotation { get; set; }

        public double XStretching { get; set; }

        public double YStretching { get; set; }

        public double RotationXStretching { get; set; }

        public double RotationYStretching { get; set; }

        public bool AllowStretching { get; set; }

        public double[] ScaleValues { get; set; }

        public int ZIndex { get; set; }

        public bool AllPages { get; set; }

        public bool FirstPage { get; set; }

        public bool LastPage { get; set; }

        public bool Pages { get; set; }

        public string RangePages { get; set; }

        public Anchor LeftAnchor { get; set; }

        public Anchor RightAnchor { get; set; }

        public Anchor TopAnchor { get; set; }

        public Anchor BottomAnchor { get; set; }

        public Anchor HorizontalAnchor { get; set; }

        public Anchor VerticalAnchor { get; set; }
    }

    public class Anchor
    {
        public bool IsUsed { get; set; }
        public double Offset { get; set; }
    }

    public static class Convertors
    {
        /// <summary>Device-independent pixels (1/96 inch) to millimetres.</summary>
        public static double DIPToMillimeters(double dip)
        {
            return dip * 25.4 / 96.0;
        }
    }
}
