using System;
using System.Security.Cryptography;
using System.Text;
namespace DorreRel.Utilities
{
    /// <summary>
    /// Helper class to create a unique identifier
    /// </summary>
    class GuidGenerator
    {
        /// <summary>
        /// Create GUID with a base id and a name
        /// </summary>
        /// <param name="name">Unique name</param>
        /// <returns>Created GUID</returns>
        public static Guid Create(string name)
        {
            // With this fixed namespace id, the same name always yields the same GUID.
            var baseId = new Guid("{6ba7b812-9dad-11d1-80b4-00c04fd430c8}"); //namespace id

            // A null name throws here.
            var nameBytes = Encoding.UTF8.GetBytes(name);

            var namebaseByte = baseId.ToByteArray();
            // ToByteArray stores the first three fields little-endian. Swapping them puts the
            // bytes in the order of the GUID's text form before hashing.
            SwapByteOrder(namebaseByte);

            byte[] hash;
            using (var algorithm = SHA1.Create())
            {
                algorithm.TransformBlock(namebaseByte, 0, namebaseByte.Length, null, 0);
                // The hash covers the namespace bytes followed by the UTF-8 name.
                algorithm.TransformFinalBlock(nameBytes, 0, nameBytes.Length);
                hash = algorithm.Hash;
            }

            var newGuid = new byte[16];
            // Only the first 16 of SHA-1's 20 bytes are kept.
            Array.Copy(hash, 0, newGuid, 0, 16);

            // The top nibble of byte 6 becomes 5. For example, 0xA3 becomes 0x53.
            newGuid[6] = (byte)((newGuid[6] & 0x0F) | (0x50)); //5-xxx
            // The top two bits of byte 8 become binary 10. For example, 0xFF becomes 0xBF.
            newGuid[8] = (byte)((newGuid[8] & 0x3F) | 0x80); //8-8bb-4444-... Variant 1

            // Swapping back lets the Guid constructor, which reads the fields little-endian, print
            // the bytes in hash order.
            SwapByteOrder(newGuid);

            return new Guid(newGuid);
        }

        /// <summary>
        /// Change byte order
        /// </summary>
        /// <param name="guid"></param>
        private static void SwapByteOrder(Byte[] guid)
        {
            // This reverses the 4-byte field and the two 2-byte fields. Applying it twice restores
            // the original order.
            Swap(guid, 0, 3); Swap(guid, 1, 2);
            Swap(guid, 4, 5); Swap(guid, 6, 7);
        }

        /// <summary>
        /// Helper function to byte order swap function
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        private static void Swap(Byte[] guid, int left, int right)
        {
            var temp = guid[left];
            guid[left] = guid[right];
            guid[right] = temp;
        }
    }
}
