/*
 * Pins down, through xUnit facts, how shared power-meter helpers turn driver text into doubles,
 * how a pulse-energy area reacts to an invalid sample, how four-quadrant orientation labels map to
 * angles, and which attributed type of the temperature-sensor assembly comes last. Each fact calls
 * static members directly, so the facts share no state and need no call order.
 */
using System.Linq;
using System.Reflection;
using Powermeter;
using Thorlabs.PMGUI.BaseDevice;
using Xunit;

namespace PMGUI.Tests
{
    // 007 and 009: the rules the device plug-ins measure and are found by.
    public class PlugInTests
    {
        [Fact]
        public void DriverResponsesBecomeNumbersInfinitiesOrNaN()
        {
            Assert.Equal(0.0015, PowermeterFunctionLibrary.getMeasurementFromResponse("1.5E-3"));
            Assert.Equal(double.NegativeInfinity, PowermeterFunctionLibrary.getMeasurementFromResponse("-inf"));
            Assert.Equal(double.PositiveInfinity, PowermeterFunctionLibrary.getMeasurementFromResponse("+inf"));
            // A response of "0" is read as NaN, not as zero, so a zero reading counts as no
            // measurement.
            Assert.True(double.IsNaN(PowermeterFunctionLibrary.getMeasurementFromResponse("0")));
            Assert.True(double.IsNaN(PowermeterFunctionLibrary.getMeasurementFromResponse("nan")));
        }

        [Fact]
        public void PulseEnergyAreaStopsAtAnInvalidSample()
        {
            // 1.5 matches a trapezoid over one step: (2 + 4) / 2 × 0.5; a NaN sample yields
            // positive infinity, not NaN.
            Assert.Equal(1.5f, PhotoPM103.ComputeArea(2f, 4f, 0.5f));
            Assert.Equal(float.PositiveInfinity, PhotoPM103.ComputeArea(float.NaN, 4f, 0.5f));
        }

        [Fact]
        public void FourQuadrantOrientationSwapsPlusAndMinusNinety()
        {
            Assert.Equal(-90, FourQuadrant.GetOrientationAngle("90°"));
            Assert.Equal(90, FourQuadrant.GetOrientationAngle("-90°"));
            Assert.Equal(0, FourQuadrant.GetOrientationAngle("0°"));
        }

        [Fact]
        public void TSP01BIsTheLastSearcherOfItsPlugIn()
        {
            // 026 DeviceManager keeps the last [DeviceInfo] type of a plug-in as its searcher; TSP01B's search covers TSP01 too.
            Assembly plugIn = Assembly.Load("ThorDev.TemperatureSensor");
            // Attribute data is read without constructing the attributes, and only the exact
            // DeviceInfoAttribute type matches.
            var searchers = plugIn.GetTypes().Where(t => t.GetCustomAttributesData().Any(a => a.AttributeType == typeof(DeviceInfoAttribute)));
            Assert.Equal("TemperatureSensor.TSP01B", searchers.Last().FullName);
        }
    }
}
