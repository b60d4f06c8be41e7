// Stand-in for NovaPDFComponent's AdvancedOptions component and preset (the driver's component library can't be had).
using System;
using System.Collections.Generic;
using WAFramework;
using WAFramework.Component;

namespace NovaPDFComponent.AdvancedOptionsComponentNamespace
{
    public class AdvancedOptionsComponent : Component
    {
        public static readonly Guid ComponentGuid = new Guid("{9F1A91B6-4BE3-4433-A179-40B54C1F5BB4}");

        public override Guid GUID
        {
            get { return ComponentGuid; }
        }

        public override Type GetPresetType()
        {
            return typeof(AdvancedOptionsPreset);
        }
    }

    public class AdvancedOptionsPreset : Preset
    {
        public AdvancedOptionsPreset()
        {
        }

        /// <summary>
        /// This body copies none of the properties below; any copying is left to Preset's
        /// constructor.
        /// </summary>
        public AdvancedOptionsPreset(AdvancedOptionsPreset other) : base(other)
        {
        }

        public override Guid Component
        {
            get { return AdvancedOptionsComponent.ComponentGuid; }
        }

        public bool OptimizeImageSequences { get; set; }

        public bool CorrectLineWidth { get; set; }

        public bool CorrectFillColors { get; set; }

        public bool IgnoreEmptyPages { get; set; }

        public bool OptimizeText { get; set; }

        public bool SilentPrint { get; set; }
    }
}
