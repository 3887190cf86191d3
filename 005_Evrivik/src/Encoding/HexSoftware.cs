using System;
using System.IO;
using Evrivik.Classes;

namespace Evrivik.Encoding
{
    public class InvalidCRCException : Exception
    {
        public InvalidCRCException() : base()
        {
        }
        public InvalidCRCException(string message) : base(message)
        {

        }
    }

    public static class HexSoftware
    {
        public const string BinaryFileExtension = ".bin";
        public const string HexFileExtension = ".hex";

        /// <summary>
        /// Reads an Intel HEX file and returns its data as a flat image starting at the first
        /// extended address seen.
        /// </summary>
        public static byte[] ToBinary(string FileName)
        {
            byte[] fileBytes = null;

            FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                        
            try
            {
                fileBytes = ToBinary(fs);                
            }
            finally
            {
                try { fs.Close(); }
                catch { }
                fs = null;
            }

            return fileBytes;
        }
        public static byte[] ToBinary(BinaryBuffer buffer)
        {
            MemoryStream ms = new MemoryStream();
            
            buffer.WriteTo(ms);
            // Rewinds so the StreamReader reads the HEX text from the beginning rather than from
            // the end of what was written.
            ms.Position = 0;
            
            return ToBinary(ms);
        }
        public static byte[] ToBinary(byte[] buffer)
        {
            return ToBinary(new MemoryStream(buffer));   
        }
        public static byte[] ToBinary(Stream stream)
        {
            // Closing the reader also closes the underlying stream passed in.
            StreamReader reader = new StreamReader(stream);
            
            try
            {
                return ToBinary(reader);
            }
            finally
            {
                try { reader.Close(); }
                catch { }
                reader = null;
            }
        }
        /// <summary>
        /// Gaps between data records are filled with 0xFF; parsing stops at the first EOF record or
        /// end of input.
        /// </summary>
        public static byte[] ToBinary(StreamReader reader)
        {
            BinaryBuffer outputBuffer = new BinaryBuffer();

            string strLineRead = string.Empty;
            Int32 len = 0;
            Int32 offset = 0;
            Int32 type = 0;
            Int32 baseAddress = 0;
            Int32 crc = 0;
            Int32 crcc = 0;

            bool firstAddress = false;
            int startAddress = 0;
            int nLineNumber = 0;

            try
            {
                // Loop ends after the EOF record is processed; any lines following it are never
                // read.
                while ((type != 0x01) // EOF record
                    && (strLineRead != null))
                {
                    strLineRead = reader.ReadLine();
                    nLineNumber++;

                    // Lines not starting with ':' are skipped, so blank lines and comments between
                    // records are allowed.
                    if ((strLineRead != null)
                        && (strLineRead.Length > 0)
                        && (strLineRead[0] == ':'))
                    {
                        // first four bytes are: length of data part, 16bit address for record start, record type
                        // after that comes the <length> number of bytes and then 8 bit CRC
                        len = Convert.ToInt32(strLineRead.Substring(1, 2), 16);	// get the count of data bytes
                        offset = Convert.ToInt32(strLineRead.Substring(3, 4), 16);  // get the offset for this record
                        type = Convert.ToInt32(strLineRead.Substring(7, 2), 16);	// get record type
                        
                        #region CheckSum
                        
                        crcc = 0;
                        // The checksum covers the length, two address bytes, type and all data
                        // bytes: 4 + len bytes.
                        for (int i = 0; i < 4 + len; i++)
                        {
                            crcc += Convert.ToInt32(strLineRead.Substring((1 + 2 * i), 2), 16);
                        }
                        // Two's complement of the low byte of the sum. Example: sum 0x1F4 gives
                        // 0xF4, and 256 - 0xF4 = 0x0C.
                        crcc = (((256 - (crcc & 0xff)) & 0xff));

                        crc = Convert.ToInt32(strLineRead.Substring((1 + 2 * (4 + len)), 2), 16);

                        if (crc != crcc)
                        {
                            // Rethrown unchanged below so callers can tell checksum failures from
                            // other format errors.
                            throw new InvalidCRCException(string.Format("CRC: {0}   CRCc: {1}", crc, crcc));
                        }
                        #endregion

                        switch (type)
                        {
                            case 0x01:	// EOF
                                break;
                            case 0x05: // EIP
                                break;
                            case 0x00:
                                //Data

                                // the rest of the record are so many 8 bit word (hex numbers)
                                if (outputBuffer.Size <= (baseAddress + offset + len - startAddress))
                                {
                                    // Extends the buffer with 0xFF up to the end of this record.
                                    // Example: size 0x10, record ending at 0x20 adds 0x10 bytes of
                                    // 0xFF.
                                    outputBuffer.FillBlock(outputBuffer.Size, ((baseAddress + offset + len) - startAddress) - outputBuffer.Size, 0xFF);
                                }

                                for (int i = 0; i < len; i++)
                                {
                                    //Read data byte-by-byte                                
                                    byte b = Convert.ToByte(strLineRead.Substring(9 + (2 * i), 2), 16);

                                    //And write at absolute address [address - startAddress]
                                    outputBuffer.SetByte((baseAddress + offset + i) - startAddress, b);
                                }

                                // A data record before any extended address record fixes the image
                                // start at 0.
                                if (firstAddress == false)
                                {
                                    startAddress = 0;
                                    firstAddress = true;
                                }
                                break;
                            case 0x02: // Extended Segment Address record
                                //Input file is no longer linear. We need to determine lower
                                //address limit from segment offset records if it's the first
                                //one and also check for reverse address jumps.

                                int offA = Convert.ToInt32(strLineRead.Substring(9, 4), 16);

                                // Segment address counts 16-byte paragraphs. Example: 0x1000
                                // becomes 0x10000.
                                offA <<= 4;
                                if (firstAddress == false)
                                {
                                    startAddress = offA;
                                    firstAddress = true;
                                }
                                else if (offA < baseAddress)
                                {
                                    //Reverse address jumps are no longer supported :( Throw an exception.
                                    throw new InvalidOperationException("Wrong order of offsets! Lesser offsets must appear first.");
                                }

                                //Set base address
                                baseAddress = offA;
                                break;

                            case 0x04: // Extended Linear Address
                                //Input file is no longer linear. We need to determine lower
                                //address limit from segment offset records if it's the first
                                //one and also check for reverse address jumps.

                                int offB = Convert.ToInt32(strLineRead.Substring(9, 4), 16);

                                // Upper 16 bits of a 32-bit address. Example: 0x0800 becomes
                                // 0x08000000, which still fits a signed Int32.
                                offB <<= 16;
                                if (firstAddress == false)
                                {
                                    startAddress = offB;
                                    firstAddress = true;
                                }
                                else if (offB < baseAddress)
                                {
                                    //Reverse address jumps are no longer supported :( Throw an exception.
                                    throw new InvalidOperationException("Wrong order of offsets! Lesser offsets must appear first.");
                                }

                                //Set base address
                                baseAddress = offB;
                                break;

                            default:
                                throw new InvalidOperationException(string.Format("Unsupported record type '{0}' at line {1}", type, nLineNumber));
                        }
                    }
                }
                return outputBuffer.ToArray();
            }
            catch (InvalidCRCException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Parsing errors such as bad hex digits or short lines are wrapped so callers see
                // one exception type.
                throw new InvalidOperationException("Error converting software from HEX to BIN!", ex);
            }
        }
	}
}
