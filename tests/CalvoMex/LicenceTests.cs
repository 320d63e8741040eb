/*
 * Tests the licence checker and the key-data formats. With no dongle and no licence file, nothing
 * is enabled. Key data built in code survives the encrypted export and the V2C and C2V strings.
 * Damaged or foreign strings give null, and a key with another id or an expired licence enables no
 * features.
 */
using System.Collections.Generic;
using System.Linq;
using CalvoMex.DRM;
using Xunit;

namespace Audit.Tests.CalvoMex
{
    /// <summary>
    /// Runs in the temporary working folder that CalvoMexFolder sets up, so no licence file from
    /// elsewhere is found.
    /// </summary>
    [Collection("CalvoMex")]
    public class LicenceTests
    {
        [Fact]
        public void WithoutDongleAndLicenceFileTheCheckerReportsTheMissingKeyAndEnablesNothing()
        {
            var checker = new ProductChecker(Product.Audit);

            Assert.Equal(EzKey.EzKeyStatus.KeyMissing, checker.CheckProductLicense());
            Assert.Empty(checker.EnabledFeatures);
            Assert.Equal(EzKey.EzKeyType.Software, checker.KeyType);
        }

        /// <summary>
        /// A software licence with key id 4711 that grants Audit's Base and Database features, with
        /// a tracing usage count of 3.
        /// </summary>
        private static EzKeyData KeyData()
        {
            var licenses = new Dictionary<Product, List<int>> { { Product.Audit, new List<int> { (int)AuditFeature.Base, (int)AuditFeature.Database } } };
            var license = new V2CData(EzKey.EzKeyType.Software, 4711, "Org", "User", "user@example.org", 12,
                LicenseType.Time, new System.DateTime(2030, 1, 1), 1, 2, 0, licenses);
            return new EzKeyData(license, new TracingInformation(3, new System.DateTime(2026, 1, 1)));
        }

        [Fact]
        public void KeyDataSurvivesItsExportFormats()
        {
            EzKeyData keyData = KeyData();

            EzKeyData fromExport = EzKeyConverter.EncryptedString2KeyData(EzKey.ExportKeyData(keyData));
            EzKeyData fromV2C = EzKeyConverter.V2CToEzKeyData(EzKeyConverter.EzKeyDataToV2C(keyData.LicenseData));
            V2CData fromC2V = V2CData.GetLicenseData(new C2VData(keyData.LicenseData).ToString());

            Assert.Equal(keyData, fromExport);
            // The usage count set in KeyData is checked on its own after the export round trip.
            Assert.Equal(3, fromExport.TracingInfo.CurrentAppUsages);
            Assert.Equal(keyData, fromV2C);
            Assert.Equal("user@example.org", fromC2V.Email);
            Assert.Equal(4711, fromC2V.KeyId);
        }

        [Fact]
        public void DamagedOrForeignFilesAreRefused()
        {
            string export = EzKey.ExportKeyData(KeyData());
            char[] damaged = export.ToCharArray();
            // The middle character becomes 'A', or 'B' if it already was 'A', so the string always
            // changes.
            damaged[damaged.Length / 2] = damaged[damaged.Length / 2] == 'A' ? 'B' : 'A';
            // Encrypted with the same vendor code as an export, but built straight from the data's
            // text; the import must refuse it.
            string withoutHeader = EzKey.Encrypt(KeyData().ToString(), EzKey.EzVendorcode);

            Assert.Null(EzKeyConverter.EncryptedString2KeyData(new string(damaged)));
            Assert.Null(EzKeyConverter.EncryptedString2KeyData("not a key file"));
            Assert.Null(EzKeyConverter.EncryptedString2KeyData(withoutHeader));
            Assert.Null(EzKeyConverter.V2CToEzKeyData(new string(damaged)));
        }

        [Fact]
        public void KeyOfAnotherDeviceOrExpiredKeyEnablesNothing()
        {
            EzKeyData keyData = KeyData();
            // The key's id is 1 while the licence carries 4711, which gives InvalidLicense.
            var foreign = new ProductChecker(Product.Audit, new EzKey(EzKey.EzKeyType.Software, 1, keyData));
            // The expiration is set to a day before now, so the second checker, with a matching
            // id, gives TimeExpired.
            keyData.LicenseData.ExpirationDate = System.DateTime.UtcNow.AddDays(-1);
            var expired = new ProductChecker(Product.Audit, new EzKey(EzKey.EzKeyType.Software, 4711, keyData));

            Assert.Equal(EzKey.EzKeyStatus.InvalidLicense, foreign.ProductStatus);
            Assert.Empty(foreign.GetProductFeatures());
            Assert.Equal(EzKey.EzKeyStatus.TimeExpired, expired.ProductStatus);
            Assert.NotEqual(EzKey.EzKeyStatus.VALID, expired.CheckProductLicense());
            Assert.Empty(expired.GetProductFeatures());
            // Importing data with id 4711 into key 1 gives WrongKey; importing null gives BadV2C.
            Assert.Equal(EzKey.UpdateStatus.WrongKey, new EzKey(EzKey.EzKeyType.Software, 1, null).ImportKeyData(KeyData()));
            Assert.Equal(EzKey.UpdateStatus.BadV2C, new EzKey(EzKey.EzKeyType.Software, 1, null).ImportKeyData(null));
        }
    }
}
