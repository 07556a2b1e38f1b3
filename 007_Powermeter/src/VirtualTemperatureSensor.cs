/*
 * Simulated external NTC temperature sensor. initializeTemperatureSensor seeds fixed R0 and beta
 * coefficients with their bounds, and both setters clamp a requested value into those bounds
 * before storing it.
 */
namespace Powermeter
{
	/// <summary>
	/// this class represents a specific temperature sensor
	/// </summary>
	public class VirtualTemperatureSensor : ExtNTCTemperatureSensor
	{
		public VirtualTemperatureSensor(Sensor sensor) : base(sensor)
		{
		}

	    /// <summary>
	    /// The setters depend on these bounds. Example: after this runs, SetBetaCoefficient(500)
	    /// stores 1000 and SetR0Coefficient(20000) stores 10000.
	    /// </summary>
	    public override void initializeTemperatureSensor()
		{
			R0Coefficient.Value = 135.0;
			BetaCoefficient.Value = 1300.0;
			R0Coefficient.LowerBound = 100.0;
			BetaCoefficient.LowerBound = 1000.0;
			R0Coefficient.UpperBound = 10000.0;
			BetaCoefficient.UpperBound = 9999.0;
		}

		public override void SetBetaCoefficient(double betacoefficient)
		{
			if (betacoefficient < BetaCoefficient.LowerBound)
			{
				betacoefficient = BetaCoefficient.LowerBound;
			}
			if (betacoefficient > BetaCoefficient.UpperBound)
			{
				betacoefficient = BetaCoefficient.UpperBound;
			}
			this.BetaCoefficient.Value = betacoefficient;
		}

		public override void SetR0Coefficient(double r0coefficient)
		{
			if (r0coefficient < R0Coefficient.LowerBound)
			{
				r0coefficient = R0Coefficient.LowerBound;
			}
			if (r0coefficient > R0Coefficient.UpperBound)
			{
				r0coefficient = R0Coefficient.UpperBound;
			}
			this.R0Coefficient.Value = r0coefficient;
		}
	}
}
