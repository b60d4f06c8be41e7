using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using IxnetecSignatureCaptureLibrary;

namespace Ixnetec.SignPro.Interop
{
    /// <summary>
    /// Represents a device.
    /// Note: This is a simple wrapper around <see cref="IxnetecSignatureCaptureLibrary.ISignatureDevice"/>.
    /// </summary>
    public class SignatureDevice : IEquatable<SignatureDevice>, IComparable<SignatureDevice>
    {
        /// <summary>
        /// A fixed order of <see cref="DeviceType"/>s.
        /// </summary>
        private static readonly System.Collections.Generic.IDictionary<DeviceType, int> DeviceTypeOrder =
            new Dictionary<DeviceType, int> { { DeviceType.DeviceType_Discrete, 0 }, { DeviceType.DeviceType_Opaque, 1 }, { DeviceType.DeviceType_Integrated, 2 } };

        /// <summary>
        /// A fixed order for driver names.
        /// </summary>
        private static readonly System.Collections.Generic.IDictionary<string, int> DriverOrder =
            new Dictionary<string, int> { { "STU", 0 }, { "grpc", 1 }, { "Microsoft Pointer API", 2 } };

        /// <summary>
        /// A fixed order for STU transport.
        /// </summary>
        private static readonly System.Collections.Generic.IDictionary<string, int> StuTransportOrder =
            new Dictionary<string, int> { { "USB", 0 }, { "Serial", 1 } };

        /// <summary>
        /// The device.
        /// </summary>
        private ISignatureDevice _device;

        /// <summary>
        /// Gets the name of a device.
        /// </summary>
        public string Name => _device?.Name;

        /// <summary>
        /// Gets the <see cref="DeviceType"/> of the <see cref="ISignatureDevice"/> instance.
        /// </summary>
        public DeviceType Type => _device?.Type ?? DeviceType.DeviceType_None;

        /// <summary>
        /// Gets the underlying <see cref="ISignatureDevice"/> instance.
        /// </summary>
        public ISignatureDevice Interface => _device;

        /// <summary>
        /// Gets the driver returning the device.
        /// </summary>
        public string Driver => _device?.Driver;

        /// <summary>
        /// Gets the transport used to connect to the device.
        /// </summary>
        public string Transport => _device?.Transport;

        /// <summary>
        /// Gets the device's serial number.
        /// </summary>
        public string SerialNumber => _device?.SerialNumber;

        /// <summary>
        /// Gets this device's <see cref="IxnetecSignatureCaptureLibrary.LicenseStatus"/> value.
        /// </summary>
        public LicenseStatus LicenseStatus => _device?.LicenseStatus ?? LicenseStatus.LicenseStatus_NoLicense;

        /// <summary>
        /// Creates a new <see cref="SignatureDevice"/> with the speciifed <see cref="SignatureDevice"/>
        /// </summary>
        /// <param name="device">The device.</param>
        [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
        public SignatureDevice(SignatureDevice device)
        {
            // Copies only the wrapped interface reference, so both wrappers share the same
            // underlying device; a null argument gives an empty wrapper.
            _device = device?.Interface;
        }

        /// <summary>
        /// Creates a new <see cref="SignatureDevice"/> with the speciifed device.
        /// </summary>
        /// <param name="device">The device.</param>
        public SignatureDevice(object device)
        {
            // Any object that does not implement ISignatureDevice, including null, leaves the
            // wrapper empty rather than throwing.
            _device = device as ISignatureDevice;
        }

        /// <summary>
        /// Determines whether the specified instance is equal to another instance.
        /// </summary>
        /// <param name="other">The other instance.</param>
        /// <returns>True if the instances are equal, false otherwise.</returns>
        public bool Equals(SignatureDevice other)
        {
            // Two empty wrappers are equal, and an empty wrapper equals null; a populated wrapper
            // never equals an empty one.
            if (other == null || other._device == null)
                return _device == null;

            if (_device == null)
                return false;

            if (Type != other.Type)
                return false;

            // Transport and licence status are not compared, so the same device on USB and Serial
            // counts as equal here even though CompareTo may order them apart.
            if (Driver != other.Driver)
                return false;

            if (Name != other.Name)
                return false;

            if (SerialNumber != other.SerialNumber)
                return false;

            return true;
        }

        /// <summary>
        /// Determines the relative order of comparison of the current instance versus the specified instance.
        /// </summary>
        /// <param name="other">The instance of <see cref="SignatureDevice"/> to compare against.</param>
        /// <returns></returns>
        /// <remarks>
        /// This class has an implicit ordering:
        /// <list type="table">
        ///     <item>Take <see cref="Driver"/> - "STU" is ordered before "grpc" is ordered before "Microsoft Pointer API"</item>
        ///     <item>Take <see cref="Type"/> - <see cref="DeviceType.DeviceType_Discrete"/> (STU pads) is ordered before <see cref="DeviceType.DeviceType_Opaque"/> is ordered before <see cref="DeviceType.DeviceType_Integrated"/> (slates)</item>
        ///     <item>Take <see cref="Transport"/> for STU devices - "USB" is ordered before "Serial"</item>
        ///     <item>Take <see cref="Name"/> - ordered alpha-numerically</item>
        /// </list>
        /// </remarks>
        public int CompareTo(SignatureDevice other)
        {
            // Empty wrappers sort after populated ones: a populated instance compared with null or
            // an empty wrapper returns -1.
            switch (other?._device)
            {
                case null when _device == null:
                    return 0;

                case null:
                    return -1;
            }

            switch (_device)
            {
                case null:
                    return 1;
            }

            // The dictionary indexer throws KeyNotFoundException for a driver outside the three
            // listed, or a null driver, so Sort fails on an unknown driver name.
            if (Driver != other.Driver)
                return DriverOrder[Driver] - DriverOrder[other.Driver];

            // A device type other than these three, such as None, also throws here.
            if (Type != other.Type)
                return DeviceTypeOrder[Type] - DeviceTypeOrder[other.Type];

            // Transport only breaks ties when both sides have a known transport; otherwise
            // ordering falls through to the name. For example USB (0) against Serial (1) gives -1.
            if (Type == DeviceType.DeviceType_Discrete)
                if (StuTransportOrder.ContainsKey(Transport) && StuTransportOrder.ContainsKey(other.Transport))
                    return StuTransportOrder[Transport] - StuTransportOrder[other.Transport];

            // A culture-sensitive string comparison; a null Name throws here.
            return Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Determines whether the specified device Id represents this instance.
        /// </summary>
        /// <param name="deviceId">Id of the device.</param>
        /// <returns>True if the deviceId matches this instance, false otherwise.</returns>
        public bool Equals(string deviceId)
        {
            // simple check for a valid value
            if (string.IsNullOrWhiteSpace(deviceId)) return false;

            // split the deviceId by our separator.
            string[] s = deviceId.Split(';');

            // if there are more than one element, and the first element matches the name, and 
            // the second element matches the serial number, return true;
            if (s.Length > 1)
            {
                // Only the first two fields are compared, so "Pad;123;extra" still matches name
                // "Pad" with serial "123".
                return s[0] == Name && s[1] == SerialNumber;
            }

            // otherwise if the first element matches the name, return true.
            return s.Length == 1 && s[0] == Name;
        }

        /// <summary>
        /// Determines whether the specified device Id could potentially represent this instance.
        /// </summary>
        /// <param name="deviceId">Id of the device.</param>
        /// <returns></returns>
        public bool SameOrSimilarName(string deviceId)
        {
            // An empty wrapper has no name to search, so it never matches.
            if (_device == null) return false;
            // simple check for a valid value
            if (string.IsNullOrWhiteSpace(deviceId)) return false;

            // split the deviceId by our separator
            string[] s = deviceId.Split(';');

            // the same or similar name
            return this.Name.IndexOf(s[0], StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
