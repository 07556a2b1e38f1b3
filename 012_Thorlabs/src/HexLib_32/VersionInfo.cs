/*
 * Decodes and checks a 64-byte version block: a 4-byte label, a 6-byte device signature, a major
 * version byte, a byte packing minor and sub-minor, then text. The constructor slices these fields
 * and turns signature and text into strings that end at the first zero byte. Validate must then be
 * called with the expected signature, and only after it passes does ToString show the version.
 * VersionInfoException reports short input and failed checks.
 */
using System;
using System.Text;

namespace Thorlabs.HexLib_32
{
    public class VersionInfoException : Exception
    {
        public enum Code { LABEL_MISSMATCH, DEV_SIGNATURE_MISSMATCH, TO_SHORT }
        public Code ExcCode { get; }

        /// <summary>
        /// Indexed by (int)code, so the order must follow the Code enumeration.
        /// </summary>
        private static readonly String[] enDescription =
        {
            "Version info unique label missmatch",
            "Version info unique device signature missmatch",
            "File end before complete version info"
        };

        public VersionInfoException(Code code) : base(enDescription[(int)code])
        {
            this.ExcCode = code;

        }
    }

    public class VersionInfo
    {

        readonly byte[] Label;
        readonly byte VerMinurSubMinor;

        public static readonly uint VERINFO_SIZE = 64;
        private static readonly uint VERINFO_LABEL_SIZE = 4;
        private static readonly uint VERINFO_SIGNATURE_SIZE = 6;
        /// <summary>
        /// 64 - (4 + 6 + 2) = 52 text bytes follow the label, the signature and the two version
        /// bytes.
        /// </summary>
        private static readonly uint VERINFO_TEXT_SIZE = VERINFO_SIZE - (VERINFO_LABEL_SIZE + VERINFO_SIGNATURE_SIZE + 2);

        public bool IsValid { get; internal set; }
        public String Signature { get; internal set; }
        public String Text { get; internal set; }
        private byte VerMajor { get; set; }


        public VersionInfo(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException();
            }
            // Only the first 64 bytes are read; longer input is accepted.
            if (data.Length < VERINFO_SIZE)
            {
                throw new VersionInfoException(VersionInfoException.Code.TO_SHORT);
            }

            IsValid = false;

            Label = new byte[VERINFO_LABEL_SIZE + 1];
            // sig and txt are one byte longer than their fields, so a zero terminator is present
            // even when a field is full.
            byte[] sig = new byte[VERINFO_SIGNATURE_SIZE + 1];
            byte[] txt = new byte[VERINFO_TEXT_SIZE + 1];

            Buffer.BlockCopy(data, 0, Label, 0, (int)VERINFO_LABEL_SIZE);
            Buffer.BlockCopy(data, (int)VERINFO_LABEL_SIZE, sig, 0, (int)VERINFO_SIGNATURE_SIZE);

            VerMajor = data[VERINFO_LABEL_SIZE + VERINFO_SIGNATURE_SIZE];
            VerMinurSubMinor = data[VERINFO_LABEL_SIZE + VERINFO_SIGNATURE_SIZE + 1];
            
            Buffer.BlockCopy(data, (int)(VERINFO_LABEL_SIZE + VERINFO_SIGNATURE_SIZE + 2), txt, 0, (int)VERINFO_TEXT_SIZE);

            Text = CStringCpy(txt);
            Signature = CStringCpy(sig);
        }

        public void Validate(String signature)
        {
            // Only the first three label bytes are checked; the fourth is not.
            if ((Label[0] != Convert.ToByte('T')) || (Label[1] != Convert.ToByte('L')) ||
                (Label[2] != Convert.ToByte('M')))
            {
                throw new VersionInfoException(VersionInfoException.Code.LABEL_MISSMATCH);
            }

            // An exact, case-sensitive comparison against the decoded signature.
            if (!String.Equals(Signature, signature))
            {
                throw new VersionInfoException(VersionInfoException.Code.DEV_SIGNATURE_MISSMATCH);
            }

            IsValid = true;
        }

        public byte VerMinor()
        {
            // Upper nibble; e.g. 0x23 gives minor 2 here and sub-minor 3 below.
            return (byte)((VerMinurSubMinor >> 4) & 0x0F);
        }

        public byte VerSubMinor()
        {
            return (byte)((VerMinurSubMinor & 0x0F));
        }

        public override String ToString()
        {
            if (!IsValid)
            {
                return "Invalid version info";
            }

            return "Version info: " + Signature + ", <" + VerMajor + "," + VerMinor() + "," + VerSubMinor() + "> " + Text;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var comp = (VersionInfo)obj;

            // Compares version numbers only; signature, text and validity are ignored.
            return (comp.VerMajor == VerMajor) && (comp.VerMinor() == VerMinor() && VerSubMinor() == comp.VerSubMinor());
        }

        public override int GetHashCode()
        {
            // Depends only on values that Equals compares, so equal versions hash alike.
            return VerMajor.GetHashCode() - VerMinurSubMinor.GetHashCode();
        }

        private String CStringCpy(byte[] bytes)
        {
            var str = new StringBuilder();
            foreach (byte b in bytes)
            {
                if (b == '\0')
                {
                    return str.ToString();
                }

                // Each byte becomes the char with the same code, so bytes above 0x7F map to
                // U+0080-U+00FF.
                str.Append((char)b);
            }

            return str.ToString();
        }

    }
}
