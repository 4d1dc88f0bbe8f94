/*
 * Compresses a file into a GZip file and expands one back again. Both methods report the outcome
 * as a bool rather than throwing: any exception in either one yields false.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace Galdetor.IO
{
    public class FileCompressor
    {
        /// <summary>
        /// Reads the whole source into memory, then writes it through a GZipStream. Read may return
        /// fewer bytes than asked, so the loop runs until the buffer is full. A zero return before
        /// that point means the file shrank, and the method reports failure.
        /// </summary>
        public bool CompressFile(string filePath, string compressedFilePath)
        {
            bool success = false;
            try
            {
                byte[] fileData;
                using (FileStream sourcefile = new FileStream(filePath, FileMode.Open))
                {
                    fileData = new byte[sourcefile.Length];
                    int offset = 0;
                    while (offset < fileData.Length)
                    {
                        int read = sourcefile.Read(fileData, offset, fileData.Length - offset);
                        if (read <= 0)
                        {
                            throw new EndOfStreamException();
                        }
                        offset += read;
                    }
                }

                using (FileStream destinationfile = new FileStream(compressedFilePath, FileMode.Create))
                {
                    // leaveOpen is false and this using block ends before the outer one, so the
                    // GZip trailer is flushed and the stream closed before the file is disposed.
                    using (GZipStream gzstream = new GZipStream(destinationfile, CompressionMode.Compress, false))
                    {
                        gzstream.Write(fileData, 0, fileData.Length);
                    }
                }
                success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Copies the decompressed bytes one at a time until ReadByte returns -1 at the end of the
        /// data. FileMode.Create overwrites an existing target file.
        /// </summary>
        public bool DecompressFile(string compressedFilePath, string filePath)
        {
            bool success = false;
            GZipStream zipStream = null;
            BinaryWriter binaryWriter = null;
            try
            {
                using (zipStream = new GZipStream(File.OpenRead(compressedFilePath), CompressionMode.Decompress, false))
                {
                    using (binaryWriter = new BinaryWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write)))
                    {
                        while (zipStream.BaseStream.CanRead)
                        {
                            int readByte = zipStream.ReadByte();
                            if (readByte < 0)
                            {
                                break;
                            }
                            binaryWriter.Write((byte)readByte);
                        }
                    }
                }
                success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }
    }
}
