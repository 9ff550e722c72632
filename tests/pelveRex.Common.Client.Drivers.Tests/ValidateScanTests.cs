using System;
using pelveRex.Common.Client.Core;
using pelveRex.Common.Client.Drivers.Models;
using pelveRex.Common.Client.Drivers.Scan.ValidateScan.Exceptions;
using Xunit;
using ScanValidator = pelveRex.Common.Client.Drivers.Scan.ValidateScan.ValidateScan;

namespace pelveRex.Common.Client.Drivers.Tests
{
    [Collection("catalog")]
    public class ValidateScanTests
    {
        public ValidateScanTests()
        {
            ServiceTagInformation.ServiceTag = "TST1234";
        }

        [Theory]
        [InlineData("0A80")]
        [InlineData("00A7F")] // found only by the last fallback, without the leading zero
        public void ValidateScanEnabled_MapsSystemIdToProductAndDownloadsItsCatalogs(string systemId)
        {
            var result = new ScanValidator().ValidateScanEnabled(new InventoryResult { SystemID = systemId });

            Assert.Equal("vm01", result.ProductID);
            Assert.True(result.ScanEnabled);
            Assert.Equal(2, result.DriverLogicVersion);
            Assert.Equal(5, result.xDriversDoc.SelectNodes("/Product/Drivers/Driver").Count);
            Assert.Equal(2, result.xDevicesDoc.SelectNodes("/Product/Devices/Device").Count);
        }

        [Fact]
        public void ValidateScanEnabled_WithoutServiceTag_Throws()
        {
            ServiceTagInformation.ServiceTag = "";

            var error = Assert.Throws<Exception>(() => new ScanValidator().ValidateScanEnabled(new InventoryResult { SystemID = "0A80" }));
            Assert.Equal("Service Tag Not Found", error.Message);
        }

        [Fact]
        public void ValidateScanEnabled_ProductNotInCatalog_Throws()
        {
            var error = Assert.Throws<Exception>(() => new ScanValidator().ValidateScanEnabled(new InventoryResult { SystemID = "0B00" }));
            Assert.Equal("Product Code Not Found", error.Message);
        }

        [Fact]
        public void ValidateScanEnabled_CatalogEntryWithoutProductId_ThrowsBiosIdMappingException()
        {
            var error = Assert.Throws<BiosIdMappingException>(() => new ScanValidator().ValidateScanEnabled(new InventoryResult { SystemID = "0999" }));
            Assert.Contains("0999", error.Message);
        }
    }
}
