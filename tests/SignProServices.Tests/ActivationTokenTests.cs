using System;
using Ixnetec.SignPro.Services.Helpers;
using Xunit;

namespace SignProServices.Tests
{
    /// <summary>A machine whose identifying values are fixed.</summary>
    internal class FixedSystemInfo : SystemInfo
    {
        private readonly string _biosUuid;
        private readonly string _driveSerial;

        public FixedSystemInfo(string biosUuid, string driveSerial)
        {
            _biosUuid = biosUuid;
            _driveSerial = driveSerial;
        }

        public override bool IsRunningInCitrixOrRDP => false;
        public override bool IsDomainJoined => false;
        public override string BiosUuid => _biosUuid;
        public override string SystemDriveSerialNumber => _driveSerial;
        public override string HddSerial => _driveSerial;
        public override string MacAddress => "001122334455";
    }

    [Collection("Licence")]
    public class ActivationTokenTests
    {
        [Fact]
        public void ATokenMadeOnThisMachineChecksOut()
        {
            MachineIdHelper.SetSystemInfo(new FixedSystemInfo("UUID-1", "SERIAL-1"));

            string token = ActivationTokenHelper.GenerateLicenceActivationToken();

            Assert.StartsWith("#3;", token);
            Assert.Equal(ActivationTokenHelper.TokenStatus.Valid, ActivationTokenHelper.CheckActivationToken(token));
            Assert.Equal("UUID-1SERIAL-1", ActivationTokenHelper.GetMachineIdFromActivationToken(token));
        }

        [Fact]
        public void ATokenFromAnotherMachineOrAlteredIsInvalid()
        {
            MachineIdHelper.SetSystemInfo(new FixedSystemInfo("UUID-1", "SERIAL-1"));
            string token = ActivationTokenHelper.GenerateLicenceActivationToken();

            string altered = token.Replace("SERIAL-1", "SERIAL-2");
            MachineIdHelper.SetSystemInfo(new FixedSystemInfo("UUID-1", "SERIAL-2"));

            Assert.Equal(ActivationTokenHelper.TokenStatus.Invalid, ActivationTokenHelper.CheckActivationToken(token));
            Assert.Equal(ActivationTokenHelper.TokenStatus.Invalid, ActivationTokenHelper.CheckActivationToken(altered));
        }

        [Fact]
        public void AnOlderFormatTokenOfThisMachineIsObsolete()
        {
            MachineIdHelper.SetSystemInfo(new FixedSystemInfo("UUID-1", "SERIAL-1"));

            string token = ActivationTokenHelper.GenerateLicenceActivationToken_v2();

            Assert.Equal(2, ActivationTokenHelper.GetFormatVersion(token));
            Assert.Equal(ActivationTokenHelper.TokenStatus.Obsolete, ActivationTokenHelper.CheckActivationToken(token));
        }
    }
}
