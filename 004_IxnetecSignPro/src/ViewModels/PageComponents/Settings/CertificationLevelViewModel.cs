/*
 * Pairs a CertificationLevel value with a localized display title chosen once in the constructor.
 * ToString returns that title, so list controls can show it without a template.
 */
using System;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Settings
{
    public class CertificationLevelViewModel
    {
        public CertificationLevel CertificationLevel { get; }
        public string Title { get; set; }

        public CertificationLevelViewModel(CertificationLevel certificationLevel)
        {
            CertificationLevel = certificationLevel;
            // Each of the three levels maps to its own resource string. Any other value, e.g. an
            // integer cast to the enum, throws ArgumentOutOfRangeException, so a constructed
            // instance always starts with a title.
            switch (certificationLevel)
            {
                case CertificationLevel.NoChanges:
                    Title = Resources.CertificationLevelOne;
                    break;
                case CertificationLevel.FormFieldFilling:
                    Title = Resources.CertificationLevelTwo;
                    break;
                case CertificationLevel.Full:
                    Title = Resources.CertificationLevelThree;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(certificationLevel), certificationLevel, null);
            }
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
