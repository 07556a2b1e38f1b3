/*
 * Extracts a byte range from an Intel HEX file by absolute address. Each line goes through
 * ParseIntelHexLine, a character state machine that checks the start colon, reads length, 16-bit
 * address, type, data and checksum, and verifies the checksum; data bytes land in the shared
 * RecordData buffer. ParseHexRecord then acts on the record type: address records set the upper
 * address bits, and data records copy overlapping bytes into the caller's result.
 * UpperAddressBytes, ResultIndex and FoundStart persist between lines, so lines must be fed in
 * file order.
 */
using System;
using System.IO;

namespace Thorlabs.HexLib_32
{
    public class IntelHEX_Reader : HEX_FileReader
    {
        /// <summary>
        /// Upper part of the absolute address, added to each data record's 16-bit address; it stays
        /// 0 until an extended address record appears.
        /// </summary>
        private ulong UpperAddressBytes;
        private enum ParseState
        {
            HEX_UNDEF,
            HEX_LEN,
            HEX_ADDR,
            HEX_TYPE,
            HEX_DATA,
            HEX_CRC,
            HEX_END
        }
        readonly byte[] RecordData;
        /// <summary>
        /// Next write position in the result. It and FoundStart are not reset anywhere in this
        /// class, so they carry over from one ReadHexFile call to the next.
        /// </summary>
        private uint ResultIndex;
        private bool FoundStart;
        /// <summary>
        /// Scratch space for the hex digits of one field; the widest field, the 4-digit address,
        /// uses four of its five slots.
        /// </summary>
        private readonly char[] HexByteBuf;

        public IntelHEX_Reader(FileStream stream) : base(stream)
        {
            this.UpperAddressBytes = 0;
            // Holds the data bytes of the current record; the one-byte length field allows at most
            // 255.
            this.RecordData = new byte[256];
            this.ResultIndex = 0;
            this.FoundStart = false;
            this.HexByteBuf = new char[5];
        }

        protected override bool ParseHexRecord(string line, ulong start, ulong length, byte[] result)
        {
            IntelHexRecord record = ParseIntelHexLine(line, RecordData);
            if (record == null)
            {
                return false;
            }
            switch (record.Type)
            {
                case IntelHexRecordType.INTEL_HEX_EXT_LIN_ADDR_RECORD:
                    {
                        if (record.Length != 2)
                        {
                            throw new HEX_ReaderException(HEX_ReaderException.Code.INV_RECORT_FORMAT, line);
                        }
                        // Linear form: the two data bytes become address bits 16-31, e.g. data 08
                        // 00 gives 0x0800 << 16 = 0x08000000.
                        UpperAddressBytes = ((ulong)((RecordData[0] << 8) | RecordData[1])) << 16;
                        break;
                    }

                case IntelHexRecordType.INTEL_HEX_EXT_SEG_ADDR_RECORD:
                    {
                        if (record.Length != 2)
                        {
                            throw new HEX_ReaderException(HEX_ReaderException.Code.INV_RECORT_FORMAT, line);
                        }
                        // Segment form: the value is shifted left by 4, e.g. data 12 34 gives
                        // 0x1234 << 4 = 0x12340.
                        UpperAddressBytes = (ulong)(((RecordData[0] << 8) | RecordData[1]) << 4);
                        break;
                    }

                case IntelHexRecordType.INTEL_HEX_DATA_RECORD:
                    {
                        // Absolute address of the record's first byte. Example with start
                        // 0x08000008 and length 16: a 16-byte record at 0x08000000 takes the first
                        // branch and copies its bytes 8-15; the next record at 0x08000010 takes
                        // the second branch, copies 8 bytes and finishes.
                        ulong str = UpperAddressBytes + record.SubSeqDataAddr;
                        if ((start >= str) && (start < (str + record.Length)))
                        {
                            ulong strOfCopy = start - str;
                            ulong copyLength = record.Length - strOfCopy;
                            bool finish = false;
                            FoundStart = true;
                            // The range also ends inside this record, so the whole request comes
                            // from here: copy exactly length bytes and report completion.
                            if (((start + length) >= str) && (start + length) <= (str + record.Length))
                            {
                                copyLength = length;
                                finish = true;
                            }

                            // Bytes are appended at ResultIndex in file order rather than placed
                            // by address, and the ResultIndex bound keeps writes inside result.
                            for (ulong i = 0; (i < copyLength) && (ResultIndex < result.Length); i++)
                            {
                                result[ResultIndex] = RecordData[strOfCopy + i];
                                ResultIndex++;
                            }

                            if (finish)
                            {
                                return true;
                            }
                        }
                        else if (((start + length) >= str) && ((start + length) <= (str + record.Length)))
                        {
                            // The range started in an earlier record and ends here, so only the
                            // bytes below start + length are copied.
                            ulong copyLength = start + length - str;
                            for (ulong i = 0; (i < copyLength) && (ResultIndex < result.Length); i++)
                            {
                                result[ResultIndex] = RecordData[i];
                                ResultIndex++;
                            }
                            return true;
                        }
                        else if (FoundStart)
                        {
                            // Start was already seen and this record holds neither start nor the
                            // end, so every byte is appended, up to the space left in result.
                            for (int i = 0; (i < record.Length) && (ResultIndex < result.Length); i++)
                            {
                                result[ResultIndex] = RecordData[i];
                                ResultIndex++;
                            }
                        }

                        break;
                    }

                // Other record types change nothing; reading stops only when a data record
                // completes the range.
                case IntelHexRecordType.INTEL_HEX_START_LIN_ADDR_RECORD:
                    {
                        break;
                    }

                default:
                    break;
            }

            return false;

        }

        private IntelHexRecord ParseIntelHexLine(string line, byte[] bytes)
        {
            ParseState state = ParseState.HEX_UNDEF;

            // index counts digits in the current field, dataCnt counts data bytes read, and
            // checkSum sums every decoded byte before the checksum field.
            uint index = 0, dataCnt = 0;
            uint checkSum = 0;

            if (string.IsNullOrWhiteSpace(line))
            {
                // Blank lines yield null, which ParseHexRecord treats as nothing to do.
                return null;
            }

            var rec = new IntelHexRecord();

            foreach (var ch in line)
            {
                // Whitespace is skipped anywhere in the line, even inside a field.
                if (char.IsWhiteSpace(ch))
                {
                    continue;
                }

                switch (state)
                {
                    case ParseState.HEX_UNDEF:
                        {
                            if (ch == ':')
                            {
                                state = ParseState.HEX_LEN;
                            }
                            else
                            {
                                throw new HEX_ReaderException(HEX_ReaderException.Code.INV_REC_START, line);
                            }

                            break;
                        }

                    case ParseState.HEX_LEN:
                        {
                            HexByteBuf[index++] = ch;
                            if (index >= 2)
                            {
                                state = ParseState.HEX_ADDR;
                                // Two digits never exceed 0xFF, so Convert.ToByte cannot overflow
                                // here; the same holds for four digits and ToUInt16.
                                rec.Length = Convert.ToByte(ByteArrayToHexVal(HexByteBuf, index));
                                checkSum += rec.Length;
                                index = 0;
                            }
                            break;
                        }

                    case ParseState.HEX_ADDR:
                        {
                            HexByteBuf[index++] = ch;
                            if (index >= 4)
                            {
                                state = ParseState.HEX_TYPE;
                                rec.SubSeqDataAddr = Convert.ToUInt16(ByteArrayToHexVal(HexByteBuf, index));
                                // The address counts toward the checksum as two separate bytes.
                                checkSum += (byte)(rec.SubSeqDataAddr >> 8);
                                checkSum += (byte)(rec.SubSeqDataAddr);
                                index = 0;
                            }
                            break;
                        }

                    case ParseState.HEX_TYPE:
                        {
                            HexByteBuf[index++] = ch;
                            if (index >= 2)
                            {
                                state = ParseState.HEX_DATA;
                                var val = Convert.ToByte(ByteArrayToHexVal(HexByteBuf, index));
                                // No three user record
                                if ((val == 3) || (val > (int)IntelHexRecordType.INTEL_HEX_START_LIN_ADDR_RECORD))
                                {
                                    throw new HEX_ReaderException(HEX_ReaderException.Code.INV_TYPE, line);
                                }
                                // The cast assumes IntelHexRecordType's values equal the type
                                // numbers found in the file.
                                rec.Type = (IntelHexRecordType)val;
                                checkSum += val;
                                index = 0;
                            }
                            break;
                        }

                    case ParseState.HEX_DATA:
                        {
                            HexByteBuf[index++] = ch;
                            if (index >= 2)
                            {
                                var val = Convert.ToByte(ByteArrayToHexVal(HexByteBuf, index));
                                checkSum += val;
                                // RecordData holds 256 bytes and the length field tops out at 255,
                                // so every stored byte fits.
                                if (bytes != null && dataCnt < bytes.Length)
                                {
                                    bytes[dataCnt] = val;
                                }

                                index = 0;
                                // After Length data bytes, the checksum field follows.
                                if (++dataCnt >= rec.Length)
                                {
                                    state = ParseState.HEX_CRC;
                                }
                            }
                            break;
                        }

                    case ParseState.HEX_CRC:
                        {
                            HexByteBuf[index++] = ch;
                            if (index >= 2)
                            {
                                state = ParseState.HEX_END;

                                rec.Crc = Convert.ToByte(ByteArrayToHexVal(HexByteBuf, index));
                                // The checksum is the two's complement of the low byte of the sum.
                                // Example :0300300002337A1E: 03+00+30+00+02+33+7A = 0xE2, and
                                // (byte)(~0xE2 + 1) = 0x1E, which matches.
                                byte checksum2 = (byte)(~checkSum + 1);
                                if (rec.Crc != checksum2)
                                {
                                    throw new HEX_ReaderException(HEX_ReaderException.Code.CRC_MISSMATCH, line);
                                }
                                index = 0;
                            }

                            break;
                        }

                    default:
                        // Characters after the checksum arrive in HEX_END and are ignored.
                        break;
                }
            }

            return rec;
        }

        private long ByteArrayToHexVal(Char[] val, uint fillLevel)
        {
            if (val.Length < 1)
            {
                return 0;
            }

            long factor = 1;
            long result = 0;

            // Reads the first fillLevel digits right to left, multiplying the place value by 16 at
            // each step; e.g. '1','A' gives 10*1 + 1*16 = 26.
            for (long actDigit = fillLevel - 1; actDigit >= 0; actDigit--)
            {
                char current = val[actDigit];
                result += factor * GetValForHexChar(current);
                factor *= 16;
            }

            return result;
        }

        private long GetValForHexChar(char c)
        {
            if (char.IsDigit(c))
            {
                return c - '0';
            }

            // A non-hex character raises FormatException rather than HEX_ReaderException, so
            // callers see a different exception type for bad digits.
            if (!char.IsLetter(c))
            {
                throw new FormatException("given char is not a valid number symbol");
            }

            switch (c)
            {
                case 'A':
                case 'a':
                    return 10;
                case 'B':
                case 'b':
                    return 11;
                case 'C':
                case 'c':
                    return 12;
                case 'D':
                case 'd':
                    return 13;
                case 'E':
                case 'e':
                    return 14;
                case 'F':
                case 'f':
                    return 15;
                default:
                    throw new FormatException("given char is not a valid number symbol");
            }

        }
    }
}
