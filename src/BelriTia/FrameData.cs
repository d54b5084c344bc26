using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows;

using ClrLib;

namespace BelriTia
{
    /// <summary>
    /// Holds one captured or loaded frame plus the layout fields needed to interpret its raw bytes.
    /// </summary>
    public class FrameData
    {
        public string srcFileName = "";		// Source File Name - if reading from a file
        public int videoFormat;         // Video Format, Off (invalid), UYVY, RGB or 16-bit Windows
        public int X;					// Image Width
        public int Y;					// Image Height
        public int bytesPerLine;		// Bytes per line
        public int bitsPerPixel;        // Bits Per Pixel (8/16/24/32)
        public int startPix;			// Start Pixel - 0, 1, or 2
        public int startLine;			// Start Line - 0 or 1
        /// <summary>
        /// Defaults to BAYER_GBRG, so a frame built with the parameterless constructor is not left
        /// at 0 (BAYER_GRBG).
        /// </summary>
        public int bayerType = FrameConvert.BAYER_GBRG;	// Bayer Encoding - FrameConvert.BAYER_* or MONOCHROME
        public bool interlaced;		// interlaced
        public bool CSICompressEnable;	// true if compressed with fast IR compress
        public int CSICompressBitsPerPixel; // compressed size
        public int videoErr;			// video errors
        /// <summary>
        /// dataType also defaults to 0, so a new frame counts as a video frame until set otherwise.
        /// </summary>
        public int dataType = 0;     // 0 = video frame, 1 = saved annotation image, 2 = saved raw data, 3 = temporal image;
        public bool noConvert;       // true if we should ignore videoFormat and superimpose directly
        public byte[] pixels;        // The data for this frame.
        public DateTime lastModifiedTime;	// The time this image was last modified.
        public DSCImage dscImage;	// if not null this is a dsci image
        public bool isBinary;		// true to indicate that no conversion was applied to this framedata

        public FrameData()
        {}
        /// <summary>
        /// Copies every field, but pixels and dscImage are reference types, so the new frame shares
        /// the same pixel array and DSCImage object as fdSrc; writing into one frame's pixels
        /// changes the other.
        /// </summary>
        public FrameData( FrameData fdSrc)
        {
            this.srcFileName = fdSrc.srcFileName;
            this.videoFormat = fdSrc.videoFormat;
            this.X = fdSrc.X;
            this.Y = fdSrc.Y;
            this.bytesPerLine = fdSrc.bytesPerLine;
            this.bitsPerPixel = fdSrc.bitsPerPixel;
            this.startPix = fdSrc.startPix;
            this.startLine = fdSrc.startLine;
            this.bayerType = fdSrc.bayerType;
            this.interlaced = fdSrc.interlaced;
            this.CSICompressEnable = fdSrc.CSICompressEnable;
            this.CSICompressBitsPerPixel = fdSrc.CSICompressBitsPerPixel;
            this.videoErr = fdSrc.videoErr;
            this.dataType = fdSrc.dataType;
            this.noConvert = fdSrc.noConvert;
            // Assigns the array reference only; allocate and copy a new array here if the copy
            // must be independent.
            this.pixels = fdSrc.pixels;
            this.lastModifiedTime = fdSrc.lastModifiedTime;
            this.dscImage = fdSrc.dscImage;
            this.isBinary = fdSrc.isBinary;
        }
    }
}
