/*
 * Pairs a signature format with its localized display title, which the constructor picks from four
 * resource strings. ToString returns that title, so the item displays as text wherever it is
 * bound.
 */
using System;
using Prism.Events;
using Prism.Mvvm;
using Ixnetec.SignPro.Models.Enums;
using Ixnetec.SignPro.Properties;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Settings
{
    public class SignatureFormatViewModel
    {
        public SignatureFormat SignatureFormat { get; }
        public string Title { get; }

        public SignatureFormatViewModel(SignatureFormat format)
        {
            SignatureFormat = format;
            switch (format)
            {
                case SignatureFormat.FreeStyle:
                    Title = Resources.SignatureFormatFSS;
                    break;

                case SignatureFormat.ISOdefault:
                    Title = Resources.SignatureFormatIsoDefault;
                    break;

                case SignatureFormat.ISOevolved2014:
                    Title = Resources.SignatureFormatIso2014;
                    break;

                case SignatureFormat.ISOevolved2021:
                    Title = Resources.SignatureFormatIso2021;
                    break;

                // Any enum value without a title mapping throws here; the settings tab builds
                // entries for these four only.
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The settings tab also passes this title to Client.TrackEvent when the signature format
        /// changes.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
