using System;
using Shared;
using Xunit;

namespace IxviDex.Tests
{
    public class ErrorTests
    {
        private sealed class TestErrorCodes : ErrorCodeRegistry
        {
            internal TestErrorCodes()
            {
                this.RegisterError(9901, "Drive {0} has {1} GB free");
            }
        }

        private static readonly object Registered = RegisterOnce();

        private static object RegisterOnce()
        {
            // The launcher loads the common codes by name from the IxviDex assembly.
            Activator.CreateInstance(Type.GetType("IxviDex.Exceptions.CommonErrorCodes, IxviDex", true));
            return new TestErrorCodes();
        }

        [Fact]
        public void CdmExceptionCarriesItsLocalizedText()
        {
            Assert.NotNull(Registered);
            var inner = new InvalidOperationException("inner");

            var plain = new CdmException(200);
            var formatted = new CdmException(9901, "probe", inner, true, "C:", "12");

            Assert.Equal("Common error 0", plain.Message);
            Assert.Equal(200, plain.ErrorCode);
            Assert.False(plain.Recovery);
            Assert.Equal("Drive C: has 12 GB free Misc Info = [probe]", formatted.Message);
            Assert.Equal(9901, formatted.ErrorCode);
            Assert.True(formatted.Recovery);
            Assert.Same(inner, formatted.InnerException);
        }

        [Fact]
        public void UnknownOrRepeatedCodesAreRefused()
        {
            Assert.NotNull(Registered);
            Assert.Throws<ArgumentException>(() => new CdmException(9999));
            Assert.Throws<ArgumentException>(() => new TestErrorCodes());
        }
    }
}
