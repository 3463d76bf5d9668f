/*
 * Holds numeric limits shared across the library: channel count and depth, thumbnail side, image
 * size in pixels and millimetres, resolution and view scale.
 */
using System;


namespace GarroDex
{
    /// <summary>
    /// Used internally to do some literal conversion
    /// </summary>
    public class MiracleConsts
    {
        public const UInt16 MaxChannelCount = 64;
        public const UInt16 MaxChannelDepth = 64;

        public const UInt32 ThumbnailDimention = 500;
        public const UInt32 MaxImageWidth = 200000;
        public const UInt32 MaxImageHeight = 200000;
        public const float MaxImageDimensionMM = 1000000;     
        public const float MinImageDimensionMM = 0.51F;

        public const float MaxResolution=(float)2.147483e+6;
        public const float MinResolution = 1.0F;


        public const float MaxViewScale = 63;
        /// <summary>
        /// 0.015625 is 1/64, so view scale runs from 1/64 up to 63.
        /// </summary>
        public const float MinViewScale = (float)0.015625;

    }
}
