/*
 * Stores text in an encrypted file. The text is zipped into one in-memory entry, the zip bytes are
 * encrypted with AES under a fixed 256-bit key and a fresh IV, and a header is written ahead of
 * the IV and the ciphertext. Read undoes these steps in reverse order, so both methods must agree
 * on the key, the version value and the header layout.
 */
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace IxmeDex.Files
{
    public class ZipCrStoragePresentation : IStoragePresentation
    {
        // Placeholder key, 32 bytes
        private readonly byte[] key256 = new byte[] {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };


        /// <summary>
        /// Written first in each file; Read returns an empty string when a file carries any other
        /// value.
        /// </summary>
        private const uint ver = 0x00010001;

        public void Write(string fileName, string contents)
        {
            byte[] encArray, inputIV, inpArray;

            using (MemoryStream mso = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(mso, ZipArchiveMode.Create))
                    using (StreamWriter writer = new StreamWriter(zip.CreateEntry(Path.GetFileName(fileName)).Open()))
                    {
                        writer.Write(contents);
                    }
                // The zip's central directory is written only when the archive is disposed, so the
                // bytes are taken after its using block closes.
                inpArray = mso.ToArray();
            }

            using (AesCryptoServiceProvider csp = new AesCryptoServiceProvider())
            {
                csp.Key = key256;
                // A new random IV on each write means identical contents give different files, and
                // the IV is stored in the file for decryption.
                csp.GenerateIV();
                ICryptoTransform encryptor = csp.CreateEncryptor(csp.Key, csp.IV);

                using (MemoryStream msEnc = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(msEnc, encryptor, CryptoStreamMode.Write))
                    {
                        using (var writer = new BinaryWriter(cs))
                            writer.Write(inpArray);
                        // Disposing the BinaryWriter also closes the CryptoStream, which writes
                        // the final padded block, so the array is copied only after that.
                        encArray = msEnc.ToArray();
                        inputIV = csp.IV;
                    }
                }
            }

            using (FileStream fStr = new FileStream(fileName, FileMode.Create))
            {
                using (BinaryWriter writer = new BinaryWriter(fStr))
                {
                    writer.Write(ver);
                    // With AES's 16-byte IV this is 24: the IV plus the two length fields that
                    // follow, without the version and this value.
                    writer.Write(inputIV.Length + 4 + 4); // Header Size
                    writer.Write(inputIV.Length);
                    writer.Write(encArray.Length);
                    writer.Write(inputIV);
                    writer.Write(encArray);
                }
            }
        }

        public string Read(string fileName)
        {
            string result = string.Empty;
            byte[] encArray, inputIV;
            int inpArraySize = 0;
            byte[] resArray;

            using (FileStream fStr = new FileStream(fileName, FileMode.Open))
            {
                using (BinaryReader reader = new BinaryReader(fStr))
                {
                    var version = reader.ReadUInt32();
                        if (version != ver)
                            return result;
                    var headerSize = reader.ReadUInt32(); // Header Size
                    var inpArrayIVSize = reader.ReadInt32();
                    // All header integers were written little-endian by BinaryWriter, and
                    // BinaryReader reads them the same way.
                    inpArraySize = reader.ReadInt32();

                    inputIV = reader.ReadBytes(inpArrayIVSize);
                    encArray = reader.ReadBytes(inpArraySize);

                }
            }

            using (AesCryptoServiceProvider csp = new AesCryptoServiceProvider())
            {
                csp.Key = key256;
                csp.IV = inputIV;
                ICryptoTransform decryptor = csp.CreateDecryptor(csp.Key, csp.IV);

                using (MemoryStream msEnc = new MemoryStream(encArray))
                {
                    using (CryptoStream cs = new CryptoStream(msEnc, decryptor, CryptoStreamMode.Read))
                    {
                        using (var reader = new BinaryReader(cs))
                            resArray = reader.ReadBytes(inpArraySize);
                    }
                }
            }


            using (MemoryStream mso = new MemoryStream(resArray))
            {
                using (ZipArchive zip = new ZipArchive(mso, ZipArchiveMode.Read))
                    using (StreamReader reader = new StreamReader((zip.Entries[0]).Open()))
                    {
                        result = reader.ReadToEnd();
                    }
            }

            return result;
        }
    }
}
