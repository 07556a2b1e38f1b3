using Thorlabs.PMGUI.BaseDevice;
using Xunit;

namespace PMGUI.Tests
{
    // 016: the range text every settings view shows, and the pass/fail verdict 024 records.
    public class BaseDeviceTests
    {
        [Theory]
        [InlineData(0.0025, "W", "2.5 mW")]
        [InlineData(0.0004567, "W", "450 µW")]
        [InlineData(-20.0, "W", "-20 W")]
        [InlineData(3.0, "dBm", "3 dBm")]
        public void RangeIsFormattedWithItsPrefix(double range, string unit, string text)
        {
            Assert.Equal(text, MathRanges.ComputeDoubleRangeToString(range, unit));
        }

        [Fact]
        public void PassFailUsesLimitsInBaseUnitsAndStaysFailed()
        {
            var calculator = new PassFailCalculator { UseLowerBoundLimit = true, UseUpperBoundLimit = true };
            // Each limit in its own unit, as 024 starts a recording: 0.001 W and 5 mW.
            calculator.ResetMeasurement((int)MathRanges.PrefixCollection.NonePrefix, (int)MathRanges.PrefixCollection.MilliPrefix, 0.001, 5);
            Assert.Equal(0.001, calculator.LimitMinBaseUnit, 12);
            Assert.Equal(0.005, calculator.LimitMaxBaseUnit, 12);

            calculator.AddMeasValue(0.003);
            calculator.AddMeasValue(0.005);   // exactly on the upper limit passes
            calculator.AddMeasValue(0.001);   // exactly on the lower limit passes
            Assert.Equal(PassFailResults.Passed, calculator.PassFailResult);

            calculator.AddMeasValue(0.0051);
            calculator.AddMeasValue(0.003);
            Assert.Equal(PassFailResults.Failed, calculator.PassFailResult);
            Assert.Equal(PassFailResults.Failed, calculator.PassFailResultMax);
            Assert.Equal(PassFailResults.Passed, calculator.PassFailResultMin);
        }
    }
}
