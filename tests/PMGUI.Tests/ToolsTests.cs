/*
 * Exercises a unit-converter view model that turns a power at a wavelength into photon flux and
 * back, and a logger that keeps messages until a callback is set. The converter holds its inputs
 * as properties that each Run method reads and writes, so the wavelength and unit index must be
 * set before a run.
 */
using System.Collections.Generic;
using Prism.Logging;
using Thorlabs.LaserCalculator.ViewModels;
using Thorlabs.PMScriptWriter;
using Xunit;

namespace PMGUI.Tests
{
    // 014 LaserCalculator's photon-flux conversion, and the logger the tools replay once their window listens.
    public class ToolsTests
    {
        [Fact]
        public void OneMilliwattAt500nmIsItsPhotonFluxAndBack()
        {
            var calculator = new UnitConverterViewModel(new CallbackLogger());
            calculator.WavelengthNano = 500;
            calculator.SelectedPowerIndex2 = 3;   // mW
            calculator.PowerWatt2Input = "1";
            calculator.RunCalculationPowerToPhotonFlux();
            // Flux is power over photon energy hc/λ: 1e-3 W / (6.626e-34 × 3e8 / 500e-9 ≈ 3.97e-19
            // J) ≈ 2.5171e15 per second.
            Assert.Equal("2.5171E+15", calculator.PhotonFluxInput);

            calculator.PowerWatt2Input = "0";
            calculator.SelectedPowerIndex2 = 4;
            calculator.RunCalculationPhotonFluxToPower();
            Assert.Equal("1", calculator.PowerWatt2Input);
            // Converting back picks the unit itself: index 4 is replaced by 3 so that the result
            // reads 1 mW.
            Assert.Equal(3, calculator.SelectedPowerIndex2);
        }

        [Fact]
        public void LogsBeforeTheCallbackAreReplayedOnceInOrder()
        {
            var logger = new CallbackLogger();
            var seen = new List<string>();
            logger.Log("a", Category.Info, Priority.None);
            logger.Log("b", Category.Warn, Priority.None);
            // With no callback yet, replay delivers nothing and keeps the saved messages.
            logger.ReplaySavedLogs();
            logger.Callback = (message, category, priority) => seen.Add(message);
            logger.ReplaySavedLogs();
            // This second replay adds nothing, so saved messages are delivered once; later logs go
            // straight to the callback.
            logger.ReplaySavedLogs();
            logger.Log("c", Category.Info, Priority.None);
            Assert.Equal(new[] { "a", "b", "c" }, seen);
        }
    }
}
