/*
 * Raises errors for a faulty DFU file suffix: each Code picks, by its integer position, a fixed
 * message from enDescription that becomes the exception text, while ExcCode keeps the code for
 * callers.
 */
using System;

namespace Thorlabs.DFULib_32
{
  public class DFU_SufixException:Exception
  {

    /// <summary>
    /// Order must match Code, because the constructor indexes this array by the enum's integer
    /// value; a new Code without a matching string here would throw IndexOutOfRangeException
    /// instead.
    /// </summary>
    private static readonly string[] enDescription = { "DFU specification number missmatch",
                                     "DFU signature field missmatch",
                                     "DFU sufix length missmatch",
                                     "DFU sufix CRC missmatch",
                                     "DFU file end before complete sufix"
    };

    public enum Code
    {
     SPEC_NUM_MISSMATCH,
     SIG_MISSMATCH,
     LENGH_MISSMATCH,
     CRC_MISSMATCH,
     STREAM_END_ERR
    }

    public Code ExcCode
    {
      get;
    }

    public DFU_SufixException(Code code) :
      base(enDescription[(int)code])
    {
      ExcCode = code;
    }
  }
}
