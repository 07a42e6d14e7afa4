// Stand-ins for small helpers of the outside utilities library.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;

namespace _3S.CoDeSys.Utilities
{
    public static class BitHelper
    {
        public static ushort LoWord(uint value)
        {
            return (ushort)(value & 0xFFFF);
        }
    }

    /// <summary>Compares by reference, whatever Equals the objects define.</summary>
    public sealed class IdentityComparer<T> : IEqualityComparer<T> where T : class
    {
        public static readonly IdentityComparer<T> Instance = new IdentityComparer<T>();

        public bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }

    public static class ImageConverterHelper
    {
        /// <summary>The image as PNG, in Base64 text.</summary>
        public static string ImageToBase64Sting(Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
