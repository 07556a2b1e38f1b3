using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Globalization;

namespace Powermeter
{
	internal class PowermeterFunctionLibrary
	{
		#region Enums
		/// <summary>
		/// Attribute values of the TLPMX wavelength, beam diameter and attenuation queries.
		/// </summary>
		public enum wavelengthIdentifier : short
		{
			TLPM_ATTR_SET_VAL = Thorlabs.TLPMX_32.Interop.TLPMConstants.AttrSetVal,
			TLPM_ATTR_MIN_VAL = Thorlabs.TLPMX_32.Interop.TLPMConstants.AttrMinVal,
			TLPM_ATTR_MAX_VAL = Thorlabs.TLPMX_32.Interop.TLPMConstants.AttrMaxVal,
		}

		/// <summary>
		/// Attribute values of TLPMX.getAnalogOutputSlope.
		/// </summary>
		public enum analogRespIdentifiers : short
		{
			TLPM_ATTR_SET_VAL = Thorlabs.TLPMX_32.Interop.TLPMConstants.AttrSetVal,
		}
		#endregion

		#region Methodes
		/// <summary>
		/// Converts a string value, for example forwarded from TL API functions and containing
		/// the measurement results, to a double number. In the case the string is not a valid
		/// number it will try to detect "-inf" and "+inf", Nan or "NaN".
		/// </summary>
		/// <param name="resultAsString">Input value as string, typically forwarded from TL API functions</param>
		/// <returns>Converted double value. May be a "NaN", "-inf" or "+inf" if the input could not be converted to double.</returns>
		public static double getMeasurementFromResponse(string resultAsString)
		{
			double result;

			// Only lower case is matched; other forms fall through to the invariant parse, which
			// reads "NaN".
			if (resultAsString.Equals("nan") || resultAsString.Contains("nan"))
			{
				resultAsString = "NaN";
			}

			// check for "-inf" / "+inf" return codes from API functions, otherwise use conversion of resultAsString
			if (resultAsString.Trim().Equals("-inf.") || resultAsString.Trim().Equals("-inf"))
			{
				result = double.NegativeInfinity;
			}
			else if (resultAsString.Trim().Equals("inf.") || resultAsString.Trim().Equals("inf") || resultAsString.Trim().Equals("+inf.") || resultAsString.Trim().Equals("+inf"))
			{
				result = double.PositiveInfinity;
			}
			// for all other values: convert to double value; take care of unexpected return values which can
			// not be converted to double
			else
			{
				try
				{
					// Invariant culture, so the decimal point is always a dot whatever the system
					// locale.
					double resultBeforeCoercion = System.Convert.ToDouble(resultAsString, CultureInfo.InvariantCulture);
					// in some calculations a dependency on division by zero may occur. To avoid the division by zero - option of ".Net"
					// the value de zero is mapped to NaN (like TLPM API library does)
					result = Math.Abs(resultBeforeCoercion) < double.Epsilon ? double.NaN : resultBeforeCoercion;
				}
				catch
				{
						result = double.NaN;
				}
			}

			return result;
		}
		#endregion
	}
}
