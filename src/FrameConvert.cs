/*
 * Converts frames between tightly packed RGB888 (three bytes R, G, B per pixel) and packed RGB,
 * YUV 4:2:0/4:2:2, single-channel raw and Bayer layouts, and loads, resizes and saves BMP/JPG
 * images. ReadBMPOrJPG decodes a file into a FrameData, can resize it and build an overlap frame,
 * then RGB888_To_FrameFormat dispatches on fd.videoFormat to a packer. FrameFormat_To_RGB888 runs
 * the reverse dispatch and leaves the frame marked RGB888_24. Packers allocate their output
 * through a ref parameter and mostly return bytes per line, with negative values as error codes.
 * ExtractBayerToRGB888 sets the static m_maxX/m_maxY that RFX and RFY read.
 */
using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.IO;
using BelriTia;

/// <summary>
/// All members but TestSaveBMP are static; most conversions replace fd.pixels with a newly
/// allocated array and update the FrameData's size fields, reporting failure through a negative
/// return value.
/// </summary>
public class FrameConvert
{
    /// <summary>
    /// Format ids held in FrameData.videoFormat and compared by the dispatchers; the trailing
    /// number is the packed bits per pixel, so RGB666_24 is 6-bit colour stored in 24-bit pixels
    /// and is handled like RGB888_24.
    /// </summary>
    public const int RGB565_16 = 1;
    public const int RGB666_18 = 2;
    public const int RGB666_24 = 3;
    public const int RGB888_24 = 4;
    public const int BGR444_16 = 5;
    public const int BGR555_16 = 6;
    public const int BGR565_16 = 7;
    public const int BGR666_18 = 8;
    public const int BGR888_24 = 9;

    /// <summary>
    /// YUV ids: YUV420_x and YUV420S_x carry chroma only on odd rows, YUV420L_8 puts U on even rows
    /// and V on odd rows, and the 4:2:2 ids interleave U Y V Y per pixel pair; the suffix is the
    /// sample depth.
    /// </summary>
    public const int YUV420L_8 = 10;
    public const int YUV420_8 = 11;
    public const int YUV420S_8 = 12;
    public const int YUV422_8 = 13;
    public const int YUV422_10 = 14;
    public const int YUV420_10 = 15;
    public const int YUV420S_10 = 16;

    /// <summary>
    /// Single-channel raw ids; the converters fill them from the luma plane of the RGB image,
    /// packed at the named depth.
    /// </summary>
    public const int RAW6 = 17;
    public const int RAW7 = 18;
    public const int RAW8 = 19;
    public const int RAW10 = 20;
    public const int RAW12 = 21;
    public const int RAW14 = 22;

    /// <summary>
    /// 30- and 36-bit RGB plus 12-bit 4:2:2; YUV422_10_12 uses the 12-bit layout with the two low
    /// bits of every sample cleared.
    /// </summary>
    public const int RGB101010_30 = 23;
    public const int RGB121212_36 = 24;
    public const int YUV422_10_12 = 25;
    public const int YUV422_12 = 26;

    /// <summary>
    /// Same packing as the RAWn ids, but each sample is the colour that fd.bayerType places at that
    /// position.
    /// </summary>
    public const int RAW6_BAYER = 27;
    public const int RAW7_BAYER = 28;
    public const int RAW8_BAYER = 29;
    public const int RAW10_BAYER = 30;
    public const int RAW12_BAYER = 31;
    public const int RAW14_BAYER = 32;

    /// <summary>
    /// No converter branch handles this id: RGB888_To_FrameFormat returns -1, FrameFormat_To_RGB888
    /// returns -196 and AvgBytesPerPixel returns 0 for it.
    /// </summary>
    public const int DSC_COMPRESSED = 33;

    /// <summary>
    /// Mosaic orders named by the first row's two samples then the second row's (GRBG is G R over B
    /// G); the values index BAYER_TYPE_NAMES.
    /// </summary>
    public const int BAYER_GRBG = 0;
    public const int BAYER_RGGB = 1;
    public const int BAYER_BGGR = 2;
    public const int BAYER_GBRG = 3;
    /// <summary>
    /// For MONOCHROME, ExtractBayerToRGB888 copies each sample into all three channels and skips
    /// interpolation.
    /// </summary>
    public const int MONOCHROME = 4;

    #region conversion utils
    /////////////////////////////////////////////////////////// utils /////////

    public static int RotateFrameNeg90(FrameData frame)
    {
        // The source must hold at least X*Y three-byte pixels; the new buffer keeps the old
        // length, so any bytes past 3*X*Y stay zero.
        if (frame.pixels.Length < frame.X * frame.Y * 3)
            return ERR.RErr(-1, "RotateFrame90: pixel buffer too small.");

        int oldX = frame.X;
        int oldY = frame.Y;
        byte[] oldPixels = frame.pixels;

        int xi, yi, newBufIdx, tmp;
        int rowSkip = 3 * oldX;

        // Width and height trade places before the copy, so every later read of frame.X and
        // frame.Y sees the rotated size.
        frame.X = oldY;
        frame.Y = oldX;
        frame.pixels = new byte[oldPixels.Length];

        newBufIdx = 0;
        // Each output row is one source column, taken from the rightmost column first and read top
        // to bottom, so new (row r, column c) is old (row c, column oldX-1-r), a 90-degree
        // counter-clockwise turn. With oldX=3, oldY=2 the first output row is old column 2, rows 0
        // and 1.
        for (xi = oldX - 1; xi >= 0; xi--)
        {
            tmp = 3 * xi;
            // tmp starts at the column's byte offset in row 0 and steps one source row (rowSkip
            // bytes) for each output pixel.
            for (yi = 0; yi < oldY; yi++, tmp += rowSkip)
            {
                frame.pixels[newBufIdx++] = oldPixels[tmp];
                frame.pixels[newBufIdx++] = oldPixels[tmp + 1];
                frame.pixels[newBufIdx++] = oldPixels[tmp + 2];
            }
        }
        return 0;
    }

    /// <summary>
    /// Reverses the three bytes of each pixel (R,G,B to B,G,R or back) into a caller-allocated dst
    /// of at least 3*W*H bytes and always returns 0. Each pixel is read into locals before it is
    /// written and i and j advance together, so src and dst may be the same array, as in
    /// LoadBMPIntoFrameData.
    /// </summary>
    public static int SwapRGB(byte[] src, int W, int H, ref byte[] dst)
    {
        int i, j;
        int iR, iG, iB;

        i = 0;
        j = 0;
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w++)
            {
                iR = src[i++];
                iG = src[i++];
                iB = src[i++];
                dst[j++] = (byte) iB;
                dst[j++] = (byte)iG;
                dst[j++] = (byte)iR;
            }
        }
        return 0;
    }

    /// <summary>
    /// Exchanges bytes 0 and 2 of each 3-byte pixel. With inPlace, dst becomes the src array
    /// itself; otherwise a new array of src.Length bytes is created, whose bytes past 3*W*H remain
    /// zero.
    /// </summary>
    public static void SwapRGB888Components(byte[] src, int W, int H, bool inPlace, ref byte[] dst)
    {
        int i = 0;
        if (inPlace)
            dst = src;
        else
            dst = new byte[src.Length];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w++)
            {
                // The first byte is held in tmp before dst[i] is overwritten, which keeps the
                // in-place case correct when dst and src are the same array.
                byte tmp = src[i];
                dst[i] = src[i + 2];
                dst[i + 1] = src[i + 1];
                dst[i + 2] = tmp;
                i += 3;
            }
        }
    }
    #endregion

    #region R{G,B}-to-YUV{420,422} conversion functions
    /////////////////////////////////////////////////////////// YUV420
    /////////

    public static int RGB888_24_To_RGB666_18(byte[] src, int W, int H, ref byte[] dst)
    {
        // Packs RGB888 into 18-bit pixels, 6 bits per component with R lowest, four pixels to
        // every 9 bytes, little-endian, and returns the line size. W must be a multiple of 4,
        // otherwise -130 is returned before dst is assigned; W=8 gives 18 bytes per line.
        int src_p = 0;
        int dst_p = 0;
        ulong pixIn;
        ulong[] A = new ulong[4];

        if (W % 4 != 0)
            return -130;

        byte r,
            g,
            b;
        int lineSize = (W * 9) / 4;

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < (W / 4); w++)
            {
                pixIn = 0;
                for (int p = 0; p < 4; p++)
                {
                    // Dropping the two low bits maps 0..255 onto 0..63: 255 becomes 63, 130
                    // becomes 32.
                    r = (byte)((src[src_p++] >> 2) & 0xff);
                    g = (byte)((src[src_p++] >> 2) & 0xff);
                    b = (byte)((src[src_p++] >> 2) & 0xff);
                    // One pixel takes 18 bits: R at bits 0-5, G at 6-11, B at 12-17.
                    A[p] = (ulong) (r | (g << 6) | (b << 12));
                }

                // Pixels sit at bit offsets 0, 18, 36 and 54; only the low 10 bits of the fourth
                // fit below bit 64, so the word yields 8 bytes and the fourth pixel's top 8 bits
                // follow as a ninth.
                pixIn = A[0] | (A[1] << 18) | (A[2] << 36) | ((A[3] & 0x3ffUL) << 54);
                for (int i = 0; i < 8; i++)
                {
                    dst[dst_p++] = (byte)(pixIn & 0xffUL);
                    pixIn >>= 8;
                }
                // Ninth byte: bits 10-17 of the fourth pixel, completing 72 bits, 9 bytes per
                // group of four.
                dst[dst_p++] = (byte)((A[3] >> 10) & 0xffUL);
            }
        }

        return lineSize;
    }

    public static int RGB888_24_To_RGB101010_30(byte[] src, int W, int H, ref byte[] dst)
    {
        // Packs RGB888 into 30-bit pixels, 10 bits per component with R lowest, four pixels per 15
        // bytes; returns 15*W/4 bytes per line (W=4 gives 15), or -130 when W is not a multiple of
        // 4.
        int src_p = 0;
        int dst_p = 0;
        ulong pixIn0,
            pixIn1;
        ulong[] pix1 = new ulong[4];

        if (W % 4 != 0)
            return -130;

        ulong r,
            g,
            b;
        int lineSize = (W * 15) / 4;

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < (W / 4); w++)
            {
                pixIn0 = 0;
                pixIn1 = 0;
                for (int p = 0; p < 4; p++)
                {
                    // Shifting left by 2 scales 8 to 10 bits with the two low bits zero: 255
                    // becomes 1020.
                    r = (ulong)(src[src_p++] << 2);
                    g = (ulong)(src[src_p++] << 2);
                    b = (ulong)(src[src_p++] << 2);
                    pix1[p] = r | (g << 10) | (b << 20);
                }

                // First word: pixel 0 at bits 0-29, pixel 1 at 30-59, and the low 4 bits of pixel
                // 2 at 60-63.
                pixIn0 = pix1[0] | (pix1[1] << 30) | ((pix1[2] & 0xfUL) << 60);
                // Second word: the remaining 26 bits of pixel 2, then pixel 3 from bit 26, 56 bits
                // in all, which the 7-byte loop below writes out.
                pixIn1 = (pix1[2] >> 4) | (pix1[3] << 26);
                for (int i = 0; i < 8; i++)
                {
                    dst[dst_p++] = (byte)(pixIn0 & 0xffUL);
                    pixIn0 >>= 8;
                }
                for (int i = 0; i < 7; i++)
                {
                    dst[dst_p++] = (byte)(pixIn1 & 0xffUL);
                    pixIn1 >>= 8;
                }
            }
        }

        return lineSize;
    }

    public static int RGB888_24_To_RGB121212_36(byte[] src, int W, int H, ref byte[] dst)
    {
        // Packs RGB888 into 36-bit pixels, 12 bits per component with R lowest, two pixels per 9
        // bytes; W must be even, and W=2 gives 9 bytes per line.
        int src_p = 0;
        int dst_p = 0;
        ulong pixIn;
        ulong[] A = new ulong[4];

        if (W % 2 != 0)
            return -130;

        ulong r,
            g,
            b;
        int lineSize = (W * 9) / 2;

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < (W / 2); w++)
            {
                pixIn = 0;
                for (int p = 0; p < 2; p++)
                {
                    // Shifting by 4 scales to 12 bits: 255 becomes 4080.
                    r = (ulong)(src[src_p++] << 4);
                    g = (ulong)(src[src_p++] << 4);
                    b = (ulong)(src[src_p++] << 4);
                    A[p] = r | (g << 12) | (b << 24);
                }

                // Pixel 0 fills bits 0-35 and the low 28 bits of pixel 1 fill bits 36-63; pixel
                // 1's top 8 bits go out as the ninth byte.
                pixIn = A[0] | ((A[1] & 0xfffffffUL) << 36);
                for (int i = 0; i < 8; i++)
                {
                    dst[dst_p++] = (byte)(pixIn & 0xffUL);
                    pixIn >>= 8;
                }
                dst[dst_p++] = (byte)((A[1] >> 28) & 0xffUL);
            }
        }

        return lineSize;
    }

    /// <summary>
    /// Keeps all five, six and five bits; RGB888_To_FrameFormat uses this packer for both RGB565_16
    /// and BGR565_16.
    /// </summary>
    public static int RGB888_24_To_RGB565_16(byte[] src, int W, int H, ref byte[] dst)
    {
        return RGB888_24_To_RGB_16(src, W, H, 0x1F, 0x3F, 0x1F, 0, 0, 0, ref dst);
    }

    /// <summary>
    /// Same as 565 except the green mask 0x3E clears the lowest green bit, leaving five significant
    /// bits in the six-bit field.
    /// </summary>
    public static int RGB888_24_To_RGB555_16(byte[] src, int W, int H, ref byte[] dst)
    {
        return RGB888_24_To_RGB_16(src, W, H, 0x1F, 0x3E, 0x1F, 0, 0, 0, ref dst);
    }

    /// <summary>
    /// The masks clear the lowest bit of each field and the offsets add half a step: R=255 gives
    /// (31 &amp; 0x1E)+1 = 31 and R=0 gives 1, so each field stays within its width.
    /// </summary>
    public static int RGB888_24_To_RGB444_16(byte[] src, int W, int H, ref byte[] dst)
    {
        return RGB888_24_To_RGB_16(src, W, H, 0x1E, 0x3C, 0x1E, 1, 2, 1, ref dst);
    }

    public static int RGB888_24_To_RGB_16(byte[] src, int W, int H, byte RMask, byte GMask, byte BMask,
        byte ROff, byte GOff, byte BOff, ref byte[] dst)
    {
        // Shared 16-bit packer: each channel is cut to 5 or 6 bits, masked, offset and stored as
        // one little-endian word; returns 2*W bytes per line.
        int ip = 0,
            op = 0;
        int pixOut,
            lineSize = W * 2;
        byte r,
            g,
            b;

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w++)
            {
                r = (byte)(((src[ip++] >> 3) & RMask) + ROff);
                g = (byte)(((src[ip++] >> 2) & GMask) + GOff);
                b = (byte)(((src[ip++] >> 3) & BMask) + BOff);
                // The first input byte lands in bits 0-4 and the third in bits 11-15; for 565,
                // input 255,0,0 gives 0x001F, written as bytes 0x1F, 0x00.
                pixOut = (b << 11) | (g << 5) | r;
                dst[op++] = (byte)(pixOut & 0xff);
                dst[op++] = (byte)((pixOut >> 8) & 0xff);
            }
        }
        return lineSize;
    }

    public static int RGB888_24_To_YUVPlane_8(byte[] src, int W, int H, ref byte[] dstY, ref byte[] dstU, ref byte[] dstV)
    {
        // Converts RGB888 into three full-resolution 8-bit planes using BT.601 studio-range
        // coefficients scaled by 256; every value is clamped to 0..255 and the method always
        // returns 0.
        int i = 0;
        int j = 0;

        dstY = new byte[W * H];
        dstU = new byte[W * H];
        dstV = new byte[W * H];
        int iR,
            iG,
            iB,
            iY,
            iU,
            iV;
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w++)
            {
                iR = src[i++];
                iG = src[i++];
                iB = src[i++];
                // The luma weights sum to 219, so white 255,255,255 gives (55845 >> 8) + 16 = 234
                // and black gives 16.
                iY = ((int)(65.481 * iR + 128.553 * iG + 24.966 * iB) >> 8) + 16;
                if (iY < 0)
                    iY = 0;
                if (iY > 255)
                    iY = 255;
                // The U and V weights sum to zero, so any grey maps to 128. The cast truncates
                // toward zero and >> then floors negatives: pure red gives U = (-9638 >> 8) + 128
                // = -38 + 128 = 90.
                iU = ((int)(-37.797 * iR - 74.203 * iG + 112.0 * iB) >> 8) + 128;
                if (iU < 0)
                    iU = 0;
                if (iU > 255)
                    iU = 255;
                // Pure red gives V = (28560 >> 8) + 128 = 111 + 128 = 239.
                iV = ((int)(112 * iR - 93.786 * iG - 18.214 * iB) >> 8) + 128;
                if (iV < 0)
                    iV = 0;
                if (iV > 255)
                    iV = 255;

                dstY[j] = (byte)iY;
                dstU[j] = (byte)iU;
                dstV[j++] = (byte)iV;
            }
        }
        return 0;
    }

    public static int RGB888_24_To_YUVPlane_10(byte[] src, int W, int H, ref ushort[] dstY, ref ushort[] dstU, ref ushort[] dstV)
    {
        // Same coefficients as the 8-bit plane but shifted right by 6 instead of 8, giving four
        // times the scale with offsets 64 and 512 and a 0..1023 clamp; white yields (55845 >> 6) +
        // 64 = 936.
        int i = 0;
        int j = 0;

        dstY = new ushort[W * H];
        dstU = new ushort[W * H];
        dstV = new ushort[W * H];
        byte r,
            g,
            b;
        int lY,
            lU,
            lV;
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w++)
            {
                r = src[i++];
                g = src[i++];
                b = src[i++];
                lY = ((int)(65.481 * r + 128.553 * g + 24.966 * b) >> 6) + 64;
                if (lY < 0)
                    lY = 0;
                if (lY > 1023)
                    lY = 1023;
                lU = ((int)(-37.797 * r - 74.203 * g + 112.0 * b) >> 6) + 512;
                if (lU < 0)
                    lU = 0;
                if (lU > 1023)
                    lU = 1023;
                lV = ((int)(112 * r - 93.786 * g - 18.214 * b) >> 6) + 512;
                if (lV < 0)
                    lV = 0;
                if (lV > 1023)
                    lV = 1023;
                dstY[j] = (ushort) lY;
                dstU[j] = (ushort)lU;
                dstV[j++] = (ushort)lV;
            }
        }
        return 0;
    }

    public static int RGB888_24_To_YUVPlane_12(byte[] src, int W, int H, ref ushort[] dstY, ref ushort[] dstU, ref ushort[] dstV)
    {
        // Shifting right by 4 with offsets 256 and 2048 gives sixteen times the 8-bit scale,
        // clamped to 0..4095; white yields 3490 + 256 = 3746.
        int i = 0;
        int j = 0;

        dstY = new ushort[W * H];
        dstU = new ushort[W * H];
        dstV = new ushort[W * H];
        byte r,
            g,
            b;
        int lY,
            lU,
            lV;
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w++)
            {
                r = src[i++];
                g = src[i++];
                b = src[i++];
                lY = ((int)(65.481 * r + 128.553 * g + 24.966 * b) >> 4) + 256;
                if (lY < 0)
                    lY = 0;
                if (lY > 4095)
                    lY = 4095;
                lU = ((int)(-37.797 * r - 74.203 * g + 112.0 * b) >> 4) + 2048;
                if (lU < 0)
                    lU = 0;
                if (lU > 4095)
                    lU = 4095;
                lV = ((int)(112 * r - 93.786 * g - 18.214 * b) >> 4) + 2048;
                if (lV < 0)
                    lV = 0;
                if (lV > 4095)
                    lV = 4095;
                dstY[j] = (ushort)lY;
                dstU[j] = (ushort)lU;
                dstV[j++] = (ushort)lV;
            }
        }
        return 0;
    }

    public static int YUVPlane_8_To_420(byte[] src, int W, int H, bool shiftChroma, ref byte[] dst)
    {
        // Halves a full-resolution chroma plane in both directions to W/2 by H/2 values; odd W or
        // H returns -130. Each output comes from the 2x2 block whose top-left sample is at i.
        int i = 0;
        int j = 0;
        byte u;

        if (H % 2 != 0 || W % 2 != 0)
            return -130;

        dst = new byte[W * H / 4];
        for (int h = 0; h < H; h += 2)
        {
            for (int w = 0; w < W; w += 2)
            {
                // shiftChroma averages only the block's left column, top and bottom, with rounding
                // (10 over 30 gives 20); otherwise all four samples are averaged with +2 rounding,
                // so 10, 20, 30, 40 gives 25.
                if (shiftChroma)
                    u = (byte)((src[i] + src[i + W] + 1) / 2);
                else
                    u = (byte)((src[i] + src[i + 1] + src[i + W] + src[i + W + 1] + 2) / 4);
                dst[j++] = u;
                // Two source columns are consumed per output; at the end of a row the extra += W
                // passes over the block's second row.
                i += 2;
            }
            i += W; // skip a line
        }
        return 0;
    }

    /// <summary>
    /// 10-bit counterpart of YUVPlane_8_To_420 on ushort planes, with the same block walk and
    /// rounding.
    /// </summary>
    public static int YUVPlane_10_To_420(ushort[] src, int W, int H, bool shiftChroma, ref ushort[] dst)
    {
        int i = 0;
        int j = 0;
        ushort u;

        if (H % 2 != 0 || W % 2 != 0)
            return -130;

        dst = new ushort[W * H / 4];
        for (int h = 0; h < H; h += 2)
        {
            for (int w = 0; w < W; w += 2)
            {
                if (shiftChroma)
                    u = (ushort)((src[i] + src[i + W] + 1) / 2);
                else
                    u = (ushort)((src[i] + src[i + 1] + src[i + W] + src[i + W + 1] + 2) / 4);
                dst[j++] = u;
                i += 2;
            }
            i += W; // skip a line
        }
        return 0;
    }

    public static int RGB888_24_To_YUV420_8(byte[] src, int W, int H, 
        bool shiftChroma, ref byte[] dst)
    {
        // Builds 4:2:0 from RGB888: even rows hold W luma bytes, odd rows hold 2W bytes with a
        // chroma byte before each luma byte, U before even columns and V before odd ones. Two rows
        // take 3W bytes and the frame W*H*3/2; the returned line size W is the even-row length.
        int rc,
            lineSize;
        int Yi = 0,
            Co = 0,
            Ce = 0,
            Do = 0;
        byte[] dstY = null,
            dstU = null,
            dstV = null;
        byte[] dstCo = null,
            dstCe = null;

        if (H % 2 != 0 || W % 2 != 0)
            return -130;

        lineSize = W;
        dst = new byte[W * H * 3 / 2];
        // Full-resolution Y, U and V planes come first; U and V are then halved by
        // YUVPlane_8_To_420 with the caller's shiftChroma.
        rc = RGB888_24_To_YUVPlane_8(src, W, H, ref dstY, ref dstU, ref dstV);
        if (rc < 0)
            return rc;
        rc = YUVPlane_8_To_420(dstU, W, H, shiftChroma, ref dstCo);
        if (rc < 0)
            return rc;
        rc = YUVPlane_8_To_420(dstV, W, H, shiftChroma, ref dstCe);
        if (rc < 0)
            return rc;

        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w++)
            {
                // Co and Ce advance only on odd rows, once per column pair, so each consumes W/2
                // values per odd row, exactly the W*H/4 values its halved plane holds.
                if ((h & 1) == 0)
                    dst[Do++] = dstY[Yi++];
                else
                {
                    if ((w & 1) == 0)
                        dst[Do++] = dstCo[Co++];
                    else
                        dst[Do++] = dstCe[Ce++];
                    dst[Do++] = dstY[Yi++];
                }
            }
        }
        return lineSize;
    }

    public static int RGB888_24_To_YUV420_10(byte[] src, int W, int H, 
        bool shiftChroma, ref byte[] dst)
    {
        // 10-bit 4:2:0 with the same row pattern as the 8-bit version; each sample is split into
        // its top 8 bits and a 2-bit fragment gathered into an extra byte. Even rows take 5 bytes
        // per 4 pixels and odd rows 5 per 2, so W must be a multiple of 4 and H even. W=8, H=2
        // gives a 10-byte and a 20-byte row, 30 = 8*2*15/8 bytes; the even-row length is returned.
        int rc,
            lineSize;
        int Yi = 0,
            Co = 0,
            Ce = 0,
            Do = 0;
        ushort[] dstY = null,
            dstU = null,
            dstV = null;
        ushort[] dstCo = null,
            dstCe = null;

        if (H % 2 != 0 || W % 4 != 0)
            return -130;

        lineSize = (W * 5) / 4;
        dst = new byte[W * H * 15 / 8];
        rc = RGB888_24_To_YUVPlane_10(src, W, H, ref dstY, ref dstU, ref dstV);
        if (rc < 0)
            return rc;
        rc = YUVPlane_10_To_420(dstU, W, H, shiftChroma, ref dstCo);
        if (rc < 0)
            return rc;
        rc = YUVPlane_10_To_420(dstV, W, H, shiftChroma, ref dstCe);
        if (rc < 0)
            return rc;

        int extra;
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w++)
            {
                if ((h & 1) == 0)
                {
                    dst[Do++] = (byte)(dstY[Yi++] >> 2);
                    if ((w & 3) == 3) // 4th of a group
                    {
                        // The extra byte holds the low 2 bits of the last four luma samples,
                        // oldest in bits 0-1: low bits 3, 1, 2, 3 give 3 | 4 | 32 | 192 = 231.
                        extra = (dstY[Yi - 4] & 3) | (dstY[Yi - 3] & 3) << 2 | (dstY[Yi - 2] & 3) << 4
                            | (dstY[Yi - 1] & 3) << 6;
                        dst[Do++] = (byte)extra;
                    }
                }
                else
                {
                    if ((w & 1) == 0)
                        dst[Do++] = (byte)(dstCo[Co++] >> 2);
                    else
                        dst[Do++] = (byte)(dstCe[Ce++] >> 2);
                    dst[Do++] = (byte)(dstY[Yi++] >> 2);
                    if ((w & 1) == 1) // 2nd part of a 10-bit pair
                    {
                        // The odd-row extra byte follows U, Y0, V, Y1 of the pair: U's low bits in
                        // 0-1, Y0's in 2-3, V's in 4-5, Y1's in 6-7, the same order as the 4:2:2
                        // 10-bit packer.
                        extra = (dstCo[Co - 1] & 3) | (dstY[Yi - 2] & 3) << 2 | (dstCe[Ce - 1] & 3) << 4
                            | (dstY[Yi - 1] & 3) << 6;
                        dst[Do++] = (byte)extra;
                    }
                }
            }
        }
        return lineSize;
    }

    public static int RGB888_24_To_YUV420L_8(byte[] src, int W, int H, 
        ref byte[] dst)
    {
        // Line-alternating 4:2:0: every row has 3 bytes per pixel pair, one chroma byte followed
        // by two luma bytes, with U on even rows and V on odd rows, so each row is 3*W/2 bytes.
        // Chroma is always box-averaged (shiftChroma false).
        int rc,
            lineSize;
        int Yi = 0,
            Co = 0,
            Ce = 0,
            Do = 0;
        byte[] dstY = null,
            dstU = null,
            dstV = null;
        byte[] dstCo = null,
            dstCe = null;

        if (H % 2 != 0 || W % 2 != 0)
            return -130;

        lineSize = (W * 3) / 2;
        dst = new byte[H * lineSize];
        rc = RGB888_24_To_YUVPlane_8(src, W, H, ref dstY, ref dstU, ref dstV);
        if (rc < 0)
            return rc;
        rc = YUVPlane_8_To_420(dstU, W, H, false, ref dstCo);
        if (rc < 0)
            return rc;
        rc = YUVPlane_8_To_420(dstV, W, H, false, ref dstCe);
        if (rc < 0)
            return rc;

        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w += 2)
            {
                // Even rows consume U and odd rows V; each takes W/2 values on each of H/2 rows,
                // exactly the W*H/4 entries of its halved plane.
                if ((h & 1) == 0)
                {
                    dst[Do++] = dstCo[Co++];
                    dst[Do++] = dstY[Yi++];
                    dst[Do++] = dstY[Yi++];
                }
                else
                {
                    dst[Do++] = dstCe[Ce++];
                    dst[Do++] = dstY[Yi++];
                    dst[Do++] = dstY[Yi++];
                }
            }
        }
        return lineSize;
    }

    /////////////////////////////////////////////////////////// YUV422
    /////////

    public static int RGB888_24_To_YUV422_8(byte[] src, int W, int H, ref byte[] dst)
    {
        // 8-bit 4:2:2 as U, Y0, V, Y1 per pixel pair, 2*W bytes per line; odd W or H goes to
        // ERR.RErr with -130. Chroma is not averaged: each pair carries the U and V of its left
        // pixel.
        int rc,
            lineSize;
        int Yi = 0,
            Co = 0,
            Ce = 0,
            Do = 0;
        byte[] dstY = null,
            dstU = null,
            dstV = null;

        if (H % 2 != 0 || W % 2 != 0)
            return ERR.RErr(-130, "Height and width must be even to convert to YUV422");

        lineSize = W * 2;
        dst = new byte[H * lineSize];
        rc = RGB888_24_To_YUVPlane_8(src, W, H, ref dstY, ref dstU, ref dstV);
        if (rc < 0)
            return rc;

        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w += 2)
            {
                dst[Do++] = dstU[Co++];
                dst[Do++] = dstY[Yi++];
                dst[Do++] = dstV[Ce++];
                dst[Do++] = dstY[Yi++];
                // This second step passes over the right pixel's chroma so Co and Ce stay aligned
                // with Yi at the next pair.
                Co++;
                Ce++; // deleting every 2nd pixel
            }
        }
        return lineSize;
    }

    public static int RGB888_24_To_YUV422_10(byte[] src, int W, int H, ref byte[] dst)
    {
        // 10-bit 4:2:2: each pair writes the top 8 bits of U, Y0, V and Y1, then one byte of their
        // low 2-bit fragments, 5 bytes per pair and 5*W/2 per line (W=4 gives 10). The right
        // pixel's chroma is dropped as in the 8-bit version.
        int rc,
            lineSize;
        int Yi = 0,
            Co = 0,
            Ce = 0,
            Do = 0;
        ushort[] dstY = null,
            dstU = null,
            dstV = null;

        if (H % 2 != 0 || W % 2 != 0)
            return ERR.RErr(-130, "Height and width must be even to convert to YUV422");

        lineSize = (W * 5) / 2;
        dst = new byte[H * lineSize];
        rc = RGB888_24_To_YUVPlane_10(src, W, H, ref dstY, ref dstU, ref dstV);
        if (rc < 0)
            return rc;

        int extra;
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w += 2)
            {
                dst[Do++] = (byte)(dstU[Co++] >> 2); // b0-7
                dst[Do++] = (byte)(dstY[Yi++] >> 2); // b8-15
                dst[Do++] = (byte)(dstV[Ce++] >> 2); // b24-31
                dst[Do++] = (byte)(dstY[Yi++] >> 2); // b32-39
                // now the 2 2-bit fragments
                extra = (dstU[Co - 1] & 3) | (dstY[Yi - 2] & 3) << 2 | (dstV[Ce - 1] & 3) << 4
                    | (dstY[Yi - 1] & 3) << 6;
                // Fragment order is U in bits 0-1, Y0 in 2-3, V in 4-5, Y1 in 6-7: U=1023, Y0=0,
                // V=2, Y1=1 gives 3 | 0 | 32 | 64 = 99.
                dst[Do++] = (byte)extra;
                Co++;
                Ce++; // deleting every 2nd pixel
            }
        }
        return lineSize;
    }

    public static int RGB888_24_To_YUV422_12(byte[] src, int W, int H, bool maskTo10Bits, ref byte[] dst)
    {
        // 12-bit 4:2:2 packing each pixel pair into 6 bytes, 3*W bytes per line. maskTo10Bits
        // clears the two low bits of every sample (0xffc); RGB888_To_FrameFormat sets it for
        // YUV422_10_12 and clears it for YUV422_12.
        int rc,
            lineSize;
        int Yi = 0,
            Co = 0,
            Ce = 0,
            Do = 0;
        ushort[] dstY = null,
            dstU = null,
            dstV = null;

        if (H % 2 != 0 || W % 2 != 0)
            return ERR.RErr(-130, "Height and width must be even to convert to YUV422");

        lineSize = (W * 3);
        dst = new byte[H * lineSize];
        rc = RGB888_24_To_YUVPlane_12(src, W, H, ref dstY, ref dstU, ref dstV);
        if (rc < 0)
            return rc;

        ushort mask = maskTo10Bits ? (ushort)0xffc : (ushort)0xfff;
        ushort u, v, y0, y1;
        ushort tmp;
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w += 2)
            {
                u = (ushort)(dstU[Co++] & mask);
                y0 = (ushort)(dstY[Yi++] & mask);
                v = (ushort)(dstV[Ce++] & mask);
                y1 = (ushort)(dstY[Yi++] & mask);

                // Cr0, Y0:
                dst[Do++] = (byte)(u & 0xff); // Lowest byte of Cr0
                // Byte 1 combines U bits 8-11 in its low nibble with Y0 bits 0-3 in its high
                // nibble; U=0xABC and Y0=0x123 give the bytes 0xBC, 0x3A, then 0x12.
                tmp = (ushort)(((u >> 8) & 0xff) | ((y0 << 4) & 0xff0));
                dst[Do++] = (byte)tmp; // High 4 bits of Cr0 + Low 4 bits of Y0

                // Remaining bits Y0, Cb0:
                tmp = (ushort) ((y0>>4) & 0xff);
                dst[Do++] = (byte)tmp; // Remaining bits Y0, and
                // Lowest byte of Cb0:
                dst[Do++] = (byte)(v & 0xff);

                // Cb0, Y1:
                tmp = (ushort)(((v >> 8) & 0xff) | ((y1 << 4) & 0xff0));
                dst[Do++] = (byte)tmp; // High 4 bits of Cb0 + Low 4 bits of Y1
                tmp = (ushort)((y1 >> 4) & 0xff);
                dst[Do++] = (byte)tmp; // Remaining bits Y1
                Co++;
                Ce++; // deleting every 2nd pixel
            }
        }
        return lineSize;
    }

    /////////////////////////////////////////////////////////// Bayer
    /////////

    public static int RGB888_24_To_Bayer8(byte[] src, int W, int H, int bayerType, ref byte[] dstBayer8)
    {
        // Simulates a sensor mosaic from RGB888: each output byte is one colour channel, chosen by
        // bayerType and the pixel's row and column parity, smoothed by a 3x3 kernel. Output is W*H
        // bytes and the method always returns 0.
        int src_p = 0;
        int dst_p = 0;
        int prev_line = 0;
        int next_line = 0;
        bool greenInRow = false;
        bool evenRowIsGreen = false;

        dstBayer8 = new byte[W * H];
        for (int h = 0; h < H; h++)
        {
            // On the top and bottom rows the vertical offset is zero, so the centre row stands in
            // for the missing neighbour; prev_pix and next_pix do the same at the left and right
            // edges.
            prev_line = 3 * W * ((h == 0) ? 0 : -1);
            next_line = 3 * W * ((h == (H - 1)) ? 0 : 1);
            // greenInRow marks a row of red and green samples and evenRowIsGreen puts green on
            // even columns: GRBG gives G R G R on row 0 and B G B G on row 1. For MONOCHROME no
            // case matches, so both flags keep false: blue on even columns, green on odd.
            switch (bayerType)
            {
                case BAYER_GRBG:
                    greenInRow = ((h & 1) == 0);
                    evenRowIsGreen = greenInRow;
                    break;
                case BAYER_RGGB:
                    greenInRow = ((h & 1) == 0);
                    evenRowIsGreen = !greenInRow;
                    break;
                case BAYER_BGGR:
                    greenInRow = ((h & 1) != 0);
                    evenRowIsGreen = greenInRow;
                    break;
                case BAYER_GBRG:
                    greenInRow = ((h & 1) != 0);
                    evenRowIsGreen = !greenInRow;
                    break;
            }

            for (int w = 0; w < W; w++)
            {
                bool greenPix = ((((w & 1) == 0) && evenRowIsGreen) || (((w & 1) != 0) && !evenRowIsGreen));
                bool redPix = !greenPix && greenInRow;
                bool bluePix = !greenPix && !greenInRow;

                // s points at the chosen channel inside the current 3-byte pixel: offset 0 for
                // red, 1 for green, 2 for blue.
                int s = src_p;
                if (greenPix)
                    s += 1;
                else if (bluePix)
                    s += 2;
                int prev_pix = (w == 0) ? 0 : -3;
                int next_pix = (w == (W - 1)) ? 0 : 3;

                int pixOut;
                // Kernel: centre weight 4 and the four edge neighbours 2 each; red and blue also
                // add the four diagonals at 1 each, so the divisor is 16 for them and 12 for
                // green. A flat area of 100 gives 1200/12 or 1600/16 = 100.
                pixOut = 4 * src[s];
                pixOut += 2 * (src[s + prev_line] + src[s + prev_pix] + src[s + next_pix] + src[s + next_line]);
                if (!greenPix)
                {
                    pixOut += src[s + prev_line + prev_pix] + src[s + prev_line + next_pix] +
                        src[s + next_line + prev_pix] + src[s + next_line + next_pix];
                    dstBayer8[dst_p++] = (byte)(pixOut / 16);
                }
                else
                    dstBayer8[dst_p++] = (byte)(pixOut / 12);
                src_p += 3;
            }
        }
        return 0;
    }

    public static int byte_To_Raw6(byte[] src, int W, int H, ref byte[] dst)
    {
        // Packs 8-bit samples into 6 bits each, four per 3 bytes with the first sample in the low
        // bits; W must be a multiple of 4 and each line is 3*W/4 bytes (W=8 gives 6).
        int src_p = 0;
        int dst_p = 0;

        if (W % 4 != 0)
            return ERR.RErr(-130, "Width must be a multiple of 4 to convert to Raw6");

        int pixOut;
        int lineSize = (W * 3) / 4;

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W / 4; w++)
            {
                pixOut = 0;
                for (int p = 0; p < 4; p++)
                    pixOut |= ((src[src_p++] >> 2) << (6 * p));

                dst[dst_p++] = (byte)(pixOut & 0xff);
                dst[dst_p++] = (byte)((pixOut >> 8) & 0xff);
                dst[dst_p++] = (byte)((pixOut >> 16) & 0xff);
            }
        }

        return lineSize;
    }

    public static int byte_To_Raw7(byte[] src, int W, int H, ref byte[] dst)
    {
        // Eight 7-bit samples go into 7 bytes, little-endian from the first sample; W must be a
        // multiple of 8, and W=16 gives 14 bytes per line.
        int src_p = 0;
        int dst_p = 0;

        if (W % 8 != 0)
            return ERR.RErr(-130, "Width must be a multiple of 8 to convert to Raw7");

        ulong pixOut;
        int lineSize = (W * 7) / 8; // no rounding

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W / 8; w++)
            {
                pixOut = 0;
                for (int p = 0; p < 8; p++)
                    pixOut |= ((ulong)((src[src_p++] >> 1) & 127)) << (7 * p);

                for (int i = 0; i < 7; i++)
                    dst[dst_p++] = (byte)((pixOut >> (8 * i)) & 0xffUL);
            }
        }

        return lineSize;
    }

    public static int byte_To_Raw10(byte[] src, int W, int H, ref byte[] dst)
    {
        // 10-bit raw from 8-bit samples: four sample bytes are copied as the upper 8 bits,
        // followed by one fragment byte that is zero because 8-bit input has no lower bits; 5
        // bytes per 4 pixels.
        int src_p = 0;
        int dst_p = 0;

        if (W % 4 != 0)
            return ERR.RErr(-130, "Width must be a multiple of 4 to convert to Raw10");

        int pixOut;
        int lineSize = (W * 5) / 4; // no rounding

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W / 4; w++)
            {
                dst[dst_p++] = src[src_p++];
                dst[dst_p++] = src[src_p++];
                dst[dst_p++] = src[src_p++];
                dst[dst_p++] = src[src_p++];
                pixOut = 0;
                dst[dst_p++] = (byte)pixOut;
            }
        }

        return lineSize;
    }

    public static int byte_To_Raw12(byte[] src, int W, int H, ref byte[] dst)
    {
        // Two sample bytes, then one zero byte where the two 4-bit low parts go; 3 bytes per 2
        // pixels, W even.
        int src_p = 0;
        int dst_p = 0;

        if (W % 2 != 0)
            return ERR.RErr(-130, "Width must be a multiple of 2 to convert to Raw12");

        int pixOut;
        int lineSize = (W * 3) / 2; // no rounding

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W / 2; w++)
            {
                dst[dst_p++] = src[src_p++];
                dst[dst_p++] = src[src_p++];
                pixOut = 0;
                dst[dst_p++] = (byte)pixOut;
            }
        }

        return lineSize;
    }

    public static int byte_To_Raw14(byte[] src, int W, int H, ref byte[] dst)
    {
        // Four sample bytes, then three zero bytes where the four 6-bit low parts go; 7 bytes per
        // 4 pixels.
        int src_p = 0;
        int dst_p = 0;

        if (W % 4 != 0)
            return ERR.RErr(-130, "Width must be a multiple of 4 to convert to Raw14");

        int lineSize = (W * 7) / 4; // no rounding
        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W / 4; w++)
            {
                dst[dst_p++] = src[src_p++];
                dst[dst_p++] = src[src_p++];
                dst[dst_p++] = src[src_p++];
                dst[dst_p++] = src[src_p++];
                dst[dst_p++] = 0;
                dst[dst_p++] = 0;
                dst[dst_p++] = 0;
            }
        }

        return lineSize;
    }

    public static int UInt16_To_Raw10(ushort[] src, int W, int H, ref byte[] dst)
    {
        // Same 5-byte layout as byte_To_Raw10 but from 10-bit samples: four top bytes (value >>
        // 2), then the low 2 bits of each with the first sample in bits 0-1. Samples 1023, 1, 2, 3
        // give bytes 255, 0, 0, 0, 231.
        int src_p = 0;
        int dst_p = 0;

        if (W % 4 != 0)
            return ERR.RErr(-130, "Width must be a multiple of 4 to convert to Raw10");

        int pixOut;
        int lineSize = (W * 5) / 4; // no rounding

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W / 4; w++)
            {
                dst[dst_p++] = (byte)(src[src_p++] >> 2);
                dst[dst_p++] = (byte)(src[src_p++] >> 2);
                dst[dst_p++] = (byte)(src[src_p++] >> 2);
                dst[dst_p++] = (byte)(src[src_p++] >> 2);
                pixOut = (src[src_p - 4] & 3) | ((src[src_p - 3] & 3) << 2) | ((src[src_p - 2] & 3) << 4)
                    | ((src[src_p - 1] & 3) << 6);
                dst[dst_p++] = (byte)pixOut;

            }
        }

        return lineSize;
    }

    public static int UInt16_To_Raw12(ushort[] src, int W, int H, ref byte[] dst)
    {
        // Top 8 bits of two 12-bit samples, then their low nibbles in one byte, first sample low:
        // 0xABC and 0x123 give 0xAB, 0x12, 0x3C.
        int src_p = 0;
        int dst_p = 0;

        if (W % 2 != 0)
            return ERR.RErr(-130, "Width must be a multiple of 2 to convert to Raw12");

        int pixOut;
        int lineSize = (W * 3) / 2; // no rounding

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W / 2; w++)
            {
                dst[dst_p++] = (byte)(src[src_p++] >> 4);
                dst[dst_p++] = (byte)(src[src_p++] >> 4);
                pixOut = (src[src_p - 2] & 15) | ((src[src_p - 1] & 15) << 4);
                dst[dst_p++] = (byte)pixOut;
            }
        }

        return lineSize;
    }

    public static int UInt16_To_Raw14(ushort[] src, int W, int H, ref byte[] dst)
    {
        // Top 8 bits of four 14-bit samples (value >> 6), then their low 6 bits packed into 24
        // bits, first sample lowest, written as 3 bytes.
        int src_p = 0;
        int dst_p = 0;

        if (W % 4 != 0)
            return ERR.RErr(-130, "Width must be a multiple of 4 to convert to Raw14");

        int pixOut;
        int lineSize = (W * 7) / 4; // no rounding

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W / 4; w++)
            {
                dst[dst_p++] = (byte)(src[src_p++] >> 6);
                dst[dst_p++] = (byte)(src[src_p++] >> 6);
                dst[dst_p++] = (byte)(src[src_p++] >> 6);
                dst[dst_p++] = (byte)(src[src_p++] >> 6);
                pixOut = 0;
                for (int p = 0; p < 4; p++)
                    pixOut |= ((src[src_p - 4 + p] & 0x3f) << (6 * p));
                dst[dst_p++] = (byte)(pixOut & 0xff);
                dst[dst_p++] = (byte)((pixOut >> 8) & 0xff);
                dst[dst_p++] = (byte)((pixOut >> 16) & 0xff);
            }
        }

        return lineSize;
    }

    public static int RGB888_To_Raw(FrameData fd, byte[] pixels, int W, int H, int bitsPerPix)
    {
        // Turns RGB888 into its luma plane and packs that as single-channel raw of the given depth
        // into fd.pixels, then records bitsPerPixel and bytesPerLine; an unsupported depth returns
        // -1 before fd is touched.
        int rc, lineSize;
        byte[] dstY = null, dstU = null, dstV = null;

        rc = RGB888_24_To_YUVPlane_8(pixels, W, H, ref dstY, ref dstU, ref dstV);
        if (rc < 0)
            return rc;
        switch (bitsPerPix)
        {
            case 6:
                lineSize = byte_To_Raw6(dstY, W, H, ref fd.pixels);
                break;
            case 7:
                lineSize = byte_To_Raw7(dstY, W, H, ref fd.pixels);
                break;
            // 8-bit output uses the luma plane as it is, one byte per pixel.
            case 8:
                fd.pixels = dstY;
                lineSize = W;
                break;
            case 10:
                lineSize = byte_To_Raw10(dstY, W, H, ref fd.pixels);
                break;
            case 12:
                lineSize = byte_To_Raw12(dstY, W, H, ref fd.pixels);
                break;
            case 14:
                lineSize = byte_To_Raw14(dstY, W, H, ref fd.pixels);
                break;
            default:
                return -1;
        }
        // A failed width check in a packer gives a negative lineSize; the size fields are then
        // left as they were.
        if (lineSize < 0)
            return lineSize;

        fd.bitsPerPixel = bitsPerPix;
        fd.bytesPerLine = lineSize;
        return 0;
    }

    public static int RGB888_to_RawBayer(FrameData fd, byte[] pixels, int W, int H, int bitsPerPix)
    {
        // Same flow as RGB888_To_Raw, but the source is the mosaic from RGB888_24_To_Bayer8 in
        // fd.bayerType order, so each raw sample is one colour channel.
        int rc, lineSize;
        byte[] bayer8 = null;

        rc = RGB888_24_To_Bayer8(pixels, W, H, fd.bayerType, ref bayer8);
        if (rc < 0)
            return rc;
        switch (bitsPerPix)
        {
            case 6:
                lineSize = byte_To_Raw6(bayer8, W, H, ref fd.pixels);
                break;
            case 7:
                lineSize = byte_To_Raw7(bayer8, W, H, ref fd.pixels);
                break;
            case 8:
                fd.pixels = bayer8;
                lineSize = W;
                break;
            case 10:
                lineSize = byte_To_Raw10(bayer8, W, H, ref fd.pixels);
                break;
            case 12:
                lineSize = byte_To_Raw12(bayer8, W, H, ref fd.pixels);
                break;
            case 14:
                lineSize = byte_To_Raw14(bayer8, W, H, ref fd.pixels);
                break;
            default:
                return -1;
        }
        if (lineSize < 0)
            return lineSize;

        fd.bitsPerPixel = bitsPerPix;
        fd.bytesPerLine = lineSize;
        return 0;
    }

    public static int InterpolateUV(byte[] srcUV, int fmt, int dstW, int dstH, ref byte[] dstUV)
    {
        // Upsamples a chroma plane from ExtractYUVPlane_8 back to dstW by dstH. 4:2:0 ids are
        // subsampled both ways (output four times the input), 4:2:2 ids only horizontally (output
        // twice); the S ids use their own weight set.
        bool uvVertSubSmp = (fmt == YUV420_8 || fmt == YUV420_10 || fmt == YUV420L_8 || fmt == YUV420S_8 || fmt == YUV420S_10);
        bool uvHorSubSmp = (fmt == YUV420S_8 || fmt == YUV420S_10);
        int nUVs = (uvVertSubSmp ? 4 : 2) * srcUV.Length;

        dstUV = new byte[nUVs];

        // The chroma width is dstW/2 for every format; the height is dstH/2 only for 4:2:0.
        int UVWidth = dstW / 2;
        int UVHeight = dstH / (uvVertSubSmp ? 2 : 1);
        int src_p = 0;
        int dst_p = 0;

        if (uvVertSubSmp)
        {
            for (int h = 0; h < dstH; h++)
            {
                bool evenHeight = ((h & 1) == 0);
                // Output row h falls between chroma rows (h-1)/2 and the next one: h=2 reads rows
                // 0 and 1, h=3 rows 1 and 2. Row 0 uses chroma row 0 twice, and rows beyond the
                // last chroma row are clamped to it; columns follow the same rule.
                int r_h1 = (h - 1) / 2;
                int r_h2 = r_h1 + 1;
                if (h == 0) { r_h1 = 0; r_h2 = 0; }
                if (r_h2 >= UVHeight)
                {
                    r_h1 = UVHeight - 1;
                    r_h2 = UVHeight - 1;
                }
                for (int w = 0; w < dstW; w++)
                {
                    bool evenWidth = ((w & 1) == 0);
                    int r_w1 = (w - 1) / 2;
                    int r_w2 = r_w1 + 1;
                    if (w == 0) { r_w1 = 0; r_w2 = 0; }
                    if (r_w2 >= UVWidth)
                    {
                        r_w1 = UVWidth - 1;
                        r_w2 = UVWidth - 1;
                    }
                    byte uv11 = srcUV[r_h1 * UVWidth + r_w1];
                    byte uv12 = srcUV[r_h1 * UVWidth + r_w2];
                    byte uv21 = srcUV[r_h2 * UVWidth + r_w1];
                    byte uv22 = srcUV[r_h2 * UVWidth + r_w2];
                    if (uvHorSubSmp)
                    {
                        // For the S ids even rows lean 3:1 on row r_h2 and odd rows on r_h1, and
                        // even columns read only column r_w2.
                        if (evenHeight && evenWidth)
                            dstUV[dst_p++] = (byte)((1 * uv12 + 3 * uv22) / 4);
                        else if (evenHeight && !evenWidth)
                            dstUV[dst_p++] = (byte)((1 * uv11 + 1 * uv12 + 3 * uv22 + 3 * uv21) / 8);
                        else if (!evenHeight && evenWidth)
                            dstUV[dst_p++] = (byte)((3 * uv12 + 1 * uv22) / 4);
                        else
                            dstUV[dst_p++] = (byte)((3 * uv11 + 3 * uv12 + 1 * uv22 + 1 * uv21) / 8);
                    }
                    else
                    {
                        // Bilinear weights 9, 3, 3, 1 over 16 favour the nearer chroma sample: at
                        // even h and w it is uv22, so h=2, w=2 gives chroma (1,1) weight 9.
                        if (evenHeight && evenWidth)
                            dstUV[dst_p++] = (byte)((1 * uv11 + 3 * uv12 + 3 * uv21 + 9 * uv22) / 16);
                        else if (evenHeight && !evenWidth)
                            dstUV[dst_p++] = (byte)((3 * uv11 + 1 * uv12 + 9 * uv21 + 3 * uv22) / 16);
                        else if (!evenHeight && evenWidth)
                            dstUV[dst_p++] = (byte)((3 * uv11 + 9 * uv12 + 1 * uv21 + 3 * uv22) / 16);
                        else
                            dstUV[dst_p++] = (byte)((9 * uv11 + 3 * uv12 + 3 * uv21 + 1 * uv22) / 16);
                    }
                }
            }
        }
        else
        {
            for (int h = 0; h < dstH; h++)
            {
                // 4:2:2 path: even columns copy the current chroma sample, odd columns average it
                // with the next and then advance, and the last column copies and advances. For
                // dstW=4 a row reads s0, (s0+s1)/2, s1, s1 and consumes two samples.
                for (int w = 0; w < dstW-1; w++)
                {
                    if ((w & 1) == 0)
                        dstUV[dst_p++] = srcUV[src_p];
                    else
                    {
                        dstUV[dst_p++] = (byte)((srcUV[src_p]+srcUV[src_p+1]) / 2);
                        src_p++;
                    }
                }
                dstUV[dst_p++] = srcUV[src_p];
                src_p++;
            }
        }
        return 0;
    }

    public static int ExtractYUVPlane_8(byte[] src, int fmt, int W, int H,
       ref byte[] dstY,
       ref byte[] dstU,
       ref byte[] dstV)
    {
        // Unpacks packed YUV into 8-bit planes: Y of W*H, U and V of W*H/2 for 4:2:2 or W*H/4 for
        // 4:2:0; deeper formats keep only their top 8 bits. Returns -130 for odd H in 4:2:0, a
        // width that does not fill whole bytes on the widest row, or a buffer shorter than H/2 row
        // pairs.
        int uvSmp = 2;
        double maxBytesPerPix = MaxBytesPerPixel(fmt);

        if (fmt == YUV420_8 || fmt == YUV420S_8 || fmt == YUV420L_8 || fmt == YUV420_10 || fmt == YUV420S_10)
        {
            uvSmp = 4;
            if (H % 2 != 0)
                return -130;
        }
        
        // W*maxBytesPerPix must be whole: YUV420_10 with W=6 needs 15 bytes and passes, W=5 needs
        // 12.5 and fails.
        if ((int) (W*maxBytesPerPix) != W*maxBytesPerPix)
            return -130; // need byte-mult dimensions
        double bytesPerPix = AvgBytesPerPixel(fmt);
        // lineSize covers a pair of rows, so H/2 pairs are compared with the source length:
        // YUV420_8 with W=8, H=2 needs 24 bytes.
        double lineSize = 2 * W * bytesPerPix;
        if ((H/2) * lineSize > src.Length)
            return -130;

        dstY = new byte[W * H];
        dstU = new byte[W * H / uvSmp];
        dstV = new byte[W * H / uvSmp];

        int u_p = 0, v_p = 0;
        int Y_p = 0, src_p = 0;
        if (fmt == YUV420_8 || fmt == YUV420S_8)
        {
            for (int h = 0; h < H; h++)
            {
                // Reads the layout written by RGB888_24_To_YUV420_8: even rows are pure luma, odd
                // rows U Y V Y.
                if ((h & 1) == 0)
                    for (int w = 0; w < W; w++)
                        dstY[Y_p++] = src[src_p++];
                else
                    for (int w = 0; w < W; w += 2)
                    {
                        dstU[u_p++] = src[src_p++];
                        dstY[Y_p++] = src[src_p++];
                        dstV[v_p++] = src[src_p++];
                        dstY[Y_p++] = src[src_p++];
                    }
            }
        }
        else if (fmt == YUV420_10 || fmt == YUV420S_10)
        {
            for (int h = 0; h < H; h++)
            {
                // Even rows hold four luma MSB bytes and a fragment byte, odd rows U Y V Y and a
                // fragment byte per pair, as written by RGB888_24_To_YUV420_10; fragments are
                // passed over.
                if ((h & 1) == 0)
                    for (int w = 0; w < W / 4; w++)
                    {
                        dstY[Y_p++] = src[src_p++];
                        dstY[Y_p++] = src[src_p++];
                        dstY[Y_p++] = src[src_p++];
                        dstY[Y_p++] = src[src_p++];
                        src_p++; // skip extra
                    }
                else
                    for (int w = 0; w < W/2; w ++)
                    {
                        dstU[u_p++] = src[src_p++];
                        dstY[Y_p++] = src[src_p++];
                        dstV[v_p++] = src[src_p++];
                        dstY[Y_p++] = src[src_p++];
                        src_p++; // skip extra
                    }
            }
        }
        else if (fmt == YUV420L_8)
        {
            for (int h = 0; h < H; h++)
            {
                // U comes from even rows and V from odd rows, each ahead of two luma bytes, as
                // RGB888_24_To_YUV420L_8 writes them.
                if ((h & 1) == 0)
                    for (int w = 0; w < W/2; w++)
                    {
                        dstU[u_p++] = src[src_p++];
                        dstY[Y_p++] = src[src_p++];
                        dstY[Y_p++] = src[src_p++];
                    }
                else
                    for (int w = 0; w < W/2; w++)
                    {
                        dstV[v_p++] = src[src_p++];
                        dstY[Y_p++] = src[src_p++];
                        dstY[Y_p++] = src[src_p++];
                    }
            }
        }
        else if (fmt == YUV422_8)
        {
            for (int h = 0; h < H; h++)
                for (int w = 0; w < W/2; w++)
                {
                    dstU[u_p++] = src[src_p++];
                    dstY[Y_p++] = src[src_p++];
                    dstV[v_p++] = src[src_p++];
                    dstY[Y_p++] = src[src_p++];
                }
        }
        else if (fmt == YUV422_10)
        {
            // Same as YUV422_8 except for the fifth byte of each pair, the low-bit fragments,
            // which is not read.
            for (int h = 0; h < H; h++)
                for (int w = 0; w < W/2; w++)
                {
                    dstU[u_p++] = src[src_p++];
                    dstY[Y_p++] = src[src_p++];
                    dstV[v_p++] = src[src_p++];
                    dstY[Y_p++] = src[src_p++];
                    src_p++; // skip fragmented 2bits
                }
        }
        else if (fmt == YUV422_10_12 || fmt == YUV422_12)
        {
            for (int h = 0; h < H; h++)
                for (int w = 0; w < W/2; w++)
                {
                    // Rebuilds the top 8 of 12 bits: byte 1's low nibble holds bits 8-11 and byte
                    // 0's high nibble bits 4-7. For bytes 0xBC, 0x3A, 0x12 this gives U=0xAB and
                    // Y0=0x12.
                    dstU[u_p++] = (byte) ((src[src_p + 1] << 4) & 0xf0 | (src[src_p + 0] >> 4) & 0x0f);
                    dstY[Y_p++] = src[src_p + 2];
                    dstV[v_p++] = (byte) ((src[src_p + 4] << 4) & 0xf0 | (src[src_p + 3] >> 4) & 0x0f);
                    dstY[Y_p++] = src[src_p + 5];
                    src_p += 6;
                }
        }

        return 0;
    }

    public static int YUVPlane_8_To_RGB888_24(byte[] srcY, byte[] srcU, byte[] srcV, int W, int H, ref byte[] dst)
    {
        // Inverts the BT.601 studio-range conversion on full-resolution planes; each coefficient
        // is the usual factor divided by 256, so the final *256 restores it (0.00456621*256 is
        // about 1.164). Results pass through BelriTia.Util.Clip with bounds 0 and 255 before the
        // byte cast.
        int src_p = 0;
        int dst_p = 0;
        dst = new byte[3 * W * H];

        int Y, Cb, Cr, r, g, b;
        double y, cb, cr;
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w++)
            {
                // Y=235 with U=V=128 gives 219*0.00456621*256 = 256 before clipping; Y=16 gives 0.
                Y = srcY[src_p] - 16;
                Cb = srcU[src_p] - 128;
                Cr = srcV[src_p++] - 128;
                y = 0.00456621 * Y;
                // Red uses Y and the Cr (V) term only, green both chroma terms, blue Y and Cb (U)
                // only.
                cb = 0.00625893 * Cr;
                r = (int)(256.0 * (y + cb));
                BelriTia.Util.Clip(0, 255, ref r);
                cb = -0.00153632 * Cb;
                cr = -0.00318811 * Cr;
                g = (int)(256.0 * (y + cb + cr));
                BelriTia.Util.Clip(0, 255, ref g);
                cb = 0.00791071 * Cb;
                b = (int)(256.0 * (y + cb));
                BelriTia.Util.Clip(0, 255, ref b);
                dst[dst_p++] = (byte)r;
                dst[dst_p++] = (byte)g;
                dst[dst_p++] = (byte)b;
            }
        }
        return 0;
    }

    public static int YUV_To_RGB888_24(byte[] srcYUV, int fmt, int W, int H, ref byte[] dstRGB)
    {
        // Three stages: unpack to 8-bit planes, upsample U and V to full size with InterpolateUV,
        // then convert per pixel; a negative code from any stage is returned at once.
        byte[] dstY = null;
        byte[] dstU = null;
        byte[] dstV = null;
        byte[] tmpU = null;
        byte[] tmpV = null;
        int rc;

        rc = ExtractYUVPlane_8(srcYUV, fmt, W, H, ref dstY, ref dstU, ref dstV);
        if (rc < 0)
            return rc;

        rc = InterpolateUV(dstU, fmt, W, H, ref tmpU);
        if (rc < 0)
            return rc;
        rc = InterpolateUV(dstV, fmt, W, H, ref tmpV);
        if (rc < 0)
            return rc;

        rc = YUVPlane_8_To_RGB888_24(dstY, tmpU,tmpV, W, H, ref dstRGB);
        return rc;
    }
    #endregion

    #region to-RGB888 conversion functions

    /// <summary>
    /// The masks keep the top 5, 6 and 5 bits of each scaled field; the first output byte comes
    /// from the word's low bits, the order the 16-bit packer uses.
    /// </summary>
    public static int RGB565_16_To_RGB888_24(byte[] src, int W, int H, ref byte[] dst)
    {
        return RGB_16_To_RGB888_24(src, W, H, 0xF8, 0xFC, 0xF8, ref dst);
    }

    public static int RGB555_16_To_RGB888_24(byte[] src, int W, int H, ref byte[] dst)
    {
        return RGB_16_To_RGB888_24(src, W, H, 0xF8, 0xF8, 0xF8, ref dst);
    }

    /// <summary>
    /// 0xF0 keeps the top 4 bits of each field that RGB888_24_To_RGB444_16 stored.
    /// </summary>
    public static int RGB444_16_To_RGB888_24(byte[] src, int W, int H, ref byte[] dst)
    {
        return RGB_16_To_RGB888_24(src, W, H, 0xF0, 0xF0, 0xF0, ref dst);
    }

    public static int RGB_16_To_RGB888_24(byte[] src, int W, int H,
        byte RMask, byte GMask, byte BMask, ref byte[] dst)
    {
        // Reads each pixel as a little-endian 16-bit word and spreads bits 0-4, 5-10 and 11-15
        // over three bytes with the low bits zero: 0x001F gives 248, 0, 0 with the 565 masks.
        // Returns 3*W.
        int ip = 0,
            op = 0;
        int pixIn,
            lineSize = W * 3;

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W; w++)
            {
                // C# evaluates operands left to right, so the first byte read is the low half of
                // the word.
                pixIn = src[ip++] | (src[ip++] << 8);
                dst[op++] = (byte)((pixIn << 3) & RMask);
                dst[op++] = (byte)(((pixIn >> 5) << 2) & GMask);
                dst[op++] = (byte)(((pixIn >> 11) << 3) & BMask);
            }
        }
        return lineSize;
    }

    public static int RGB666_18_To_RGB888_24(byte[] src, int W, int H, ref byte[] dst)
    {
        // Unpacks four 18-bit pixels from each 9 bytes back to RGB888, putting each 6-bit
        // component in the top bits (63 becomes 252); W must be a multiple of 4.
        int ip = 0,
            op = 0;
        ulong[] pixIn = new ulong[2];

        if (W % 4 != 0)
            return -130;

        int lineSize = 3 * W;

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < (W / 4); w++)
            {
                pixIn[0] = 0;
                for (int p = 0; p < 8; p++)
                    pixIn[0] |= (((ulong)src[ip++]) << (8 * p));
                pixIn[1] = src[ip++];

                for (int p = 0; p < 4; p++)
                {
                    dst[op++] = (byte)((pixIn[0] & 0x3f) << 2);
                    dst[op++] = (byte)(((pixIn[0] >> 6) & 0x3f) << 2);
                    dst[op++] = (byte)(((pixIn[0] >> 12) & 0x3f) << 2);
                    // After each pixel the word moves down 18 bits and the ninth byte is ORed in
                    // at bit 46, which after the first shift is where bits 10-17 of the fourth
                    // pixel belong.
                    pixIn[0] = (pixIn[0] >> 18) | (((pixIn[1]) & 0x3ffff) << (64 - 18));
                }
            }
        }
        return lineSize;
    }

    public static int RGB101010_30_To_RGB888_24(byte[] src, int W, int H, ref byte[] dst)
    {
        // Reads each 15 bytes as a 64-bit and a 56-bit little-endian word, then takes the top 8 of
        // each 10-bit component for four pixels; W must be a multiple of 4.
        int src_p = 0;
        int dst_p = 0;
        ulong pixIn0,
            pixIn1;

        if (W % 4 != 0)
            return -130;

        int lineSize = 3 * W;

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W / 4; w++)
            {
                pixIn0 = 0;
                for (int p = 0; p < 8; p++)
                    pixIn0 |= ((ulong)src[src_p++]) << (8 * p);
                pixIn1 = 0;
                for (int p = 0; p < 7; p++)
                    pixIn1 |= ((ulong)src[src_p++]) << (8 * p);

                for (int p = 0; p < 4; p++)
                {
                    dst[dst_p++] = (byte)((pixIn0 & 0x3ff) >> 2);
                    dst[dst_p++] = (byte)(((pixIn0 >> 10) & 0x3ff) >> 2);
                    dst[dst_p++] = (byte)(((pixIn0 >> 20) & 0x3ff) >> 2);
                    // Shifting by 30 moves the next pixel to bit 0 and brings the second word in
                    // at bit 34, directly above pixel 2's low 4 bits.
                    pixIn0 = (pixIn0 >> 30) | ((pixIn1 & 0x3fffffff) << (64 - 30));
                    pixIn1 = (pixIn1 >> 30);
                }
            }
        }
        return lineSize;
    }

    public static int RGB121212_36_To_RGB888_24(byte[] src, int W, int H, ref byte[] dst)
    {
        // Each 9 bytes hold two 36-bit pixels; every 12-bit component keeps its top 8 bits, so
        // 4080 becomes 255.
        int src_p = 0;
        int dst_p = 0;
        ulong pixIn;
        ulong[] pix1 = new ulong[2];

        if (W % 2 != 0)
            return -130;

        int lineSize = 3 * W;

        dst = new byte[H * lineSize];
        for (int h = 0; h < H; h++)
        {
            for (int w = 0; w < W / 2; w++)
            {
                pixIn = 0;
                for (int p = 0; p < 8; p++)
                    pixIn |= ((ulong)src[src_p++]) << (8 * p);
                pix1[0] = src[src_p++];

                for (int p = 0; p < 2; p++)
                {
                    dst[dst_p++] = (byte)((pixIn & 0xfff) >> 4);
                    dst[dst_p++] = (byte)(((pixIn >> 12) & 0xfff) >> 4);
                    dst[dst_p++] = (byte)(((pixIn >> 24) & 0xfff) >> 4);
                    // After the first pixel the ninth byte is placed at bits 28-35, above the 28
                    // low bits of pixel 1.
                    pixIn = (pixIn >> 36) | (pix1[0] << (64 - 36));
                }
            }
        }
        return lineSize;
    }

    /// <summary>
    /// Mirrors a negative index about 0, so -1 becomes 1; the step keeps row or column parity, so a
    /// mirrored Bayer neighbour is the same colour.
    /// </summary>
    public static int RFZ(int x)
    {
        if (x >= 0)
            return x;
        else
            return -x;
    }

    /// <summary>
    /// Mirrors an index past m_maxX, so m_maxX+1 becomes m_maxX-1; m_maxX must already hold W-1,
    /// which ExtractBayerToRGB888 sets before any use.
    /// </summary>
    public static int RFX(int x)
    {
        if (x <= m_maxX)
            return x;
        else
            return 2 * m_maxX - x;
    }

    /// <summary>
    /// Row counterpart of RFX, mirroring against m_maxY.
    /// </summary>
    public static int RFY(int y)
    {
        if (y <= m_maxY)
            return y;
        else
            return 2 * m_maxY - y;
    }

    public static int ExtractBayerToRGB888(byte[] src, int W, int H, int bayerType, int bitsPerPix, ref byte[] dst)
    {
        // Demosaics a packed raw frame into RGB888: a bit reader puts one sample per pixel into
        // its mosaic channel of an int[H,W,3] buffer, a second pass fills each pixel's two missing
        // channels from neighbours, and the result is scaled to 8 bits.
        bool greenInRow = false;
        bool evenRowIsGreen = false;

        // Each line must end on a byte boundary: 6 bits with W=4 gives 24 bits and passes, W=5
        // gives 30 and returns -130.
        if ((W*bitsPerPix % 8) != 0)
            return -130;

        int [,,] tmp = new int[H, W, 3];
        // Little-endian bit reader: samples come off the low end of rdBits and pendingNumBits
        // counts the valid bits; the first four bytes are loaded up front, so src must hold at
        // least four.
        uint rdBits = (uint)(src[0] | (src[1] << 8) | (src[2] << 16) | (src[3] << 24));
        int nextByte = 4;
        int pendingNumBits = 32;
        // RFX and RFY read these statics during the second pass.
        m_maxX = W - 1;
        m_maxY = H - 1;
        int divShift = 0;
        int lineByteJump = 0;
        // These constants equal 10, 12 and 14, so RAW10, RAW12 and RAW14 land here: the reader
        // takes 8-bit samples and, after every lineByteJump samples, discards divShift bytes. For
        // 10 bits that keeps the 4 MSB bytes of each 5, for 12 bits 2 of 3, for 14 bits 4 of 7,
        // and the output scaling then works at 8 bits.
        if (bitsPerPix == YUV420L_8) {
            bitsPerPix = 8;
            lineByteJump = 4;
            divShift = 1;
        }
        else if (bitsPerPix == YUV420S_8) {
            bitsPerPix = 8;
            lineByteJump = 2;
            divShift = 1;
        }
        else if (bitsPerPix == YUV422_10) {
            bitsPerPix = 8;
            lineByteJump = 4;
            divShift = 3;
        }
        // Mask for one sample, for example 0x3F at 6 bits.
        uint bitsMask = (1U << bitsPerPix) - 1;
        bool monochrome = (bayerType == MONOCHROME);
        for (int y = 0; y < H; y++)
        {
            switch (bayerType)
            {
                case BAYER_GRBG:
                    greenInRow = ((y & 1) == 0);
                    evenRowIsGreen = greenInRow;
                    break;
                case BAYER_RGGB:
                    greenInRow = ((y & 1) == 0);
                    evenRowIsGreen = !greenInRow;
                    break;
                case BAYER_BGGR:
                    greenInRow = ((y & 1) != 0);
                    evenRowIsGreen = greenInRow;
                    break;
                case BAYER_GBRG:
                    greenInRow = ((y & 1) != 0);
                    evenRowIsGreen = !greenInRow;
                    break;
            }

            int lineByteDiv = 0;
            for (int x = 0; x < W; x++)
            {
                bool greenPix = ((((x & 1) == 0) && evenRowIsGreen) || (((x & 1) != 0) && !evenRowIsGreen));
                bool redPix = !greenPix && greenInRow;

                // extract next pix
                uint pix = rdBits & bitsMask;
                rdBits >>= bitsPerPix;
                pendingNumBits -= bitsPerPix;
                // Refills a byte at a time until at least 24 bits are pending, enough for the next
                // sample; near the end of src it stops adding.
                while ((nextByte < src.Length) && (pendingNumBits < 24))
                {
                    rdBits |= (((uint)src[nextByte++]) << pendingNumBits);
                    pendingNumBits += 8;
                }
                if (monochrome)
                {
                    tmp[y, x, 0] = (int) pix;
                    tmp[y, x, 1] = (int)pix;
                    tmp[y, x, 2] = (int)pix;
                }
                else if (redPix)
                    tmp[y, x, 0] = (int)pix;
                else if (greenPix)
                    tmp[y, x, 1] = (int)pix;
                else
                    tmp[y, x, 2] = (int)pix;

                // need to jump line skip bytes
                if (++lineByteDiv == lineByteJump)
                {
                    // Dropping 8*divShift bits passes over the packed low-bit bytes; lineByteJump
                    // 0 is never matched by the incremented counter, so plain depths never skip.
                    rdBits >>= (8*divShift);
                    pendingNumBits -= (8*divShift);
                    while ((nextByte < src.Length) && (pendingNumBits < 24))
                    {
                        rdBits |= (((uint)src[nextByte++]) << pendingNumBits);
                        pendingNumBits += 8;
                    }
                    lineByteDiv = 0;
                }
            }
        }
        // Monochrome frames already hold the sample in all three channels and skip interpolation.
        if (! monochrome)
        {
            for (int y = 0; y < H; y++)
            {
                switch (bayerType)
                {
                    case BAYER_GRBG:
                        greenInRow = ((y & 1) == 0);
                        evenRowIsGreen = greenInRow;
                        break;
                    case BAYER_RGGB:
                        greenInRow = ((y & 1) == 0);
                        evenRowIsGreen = !greenInRow;
                        break;
                    case BAYER_BGGR:
                        greenInRow = ((y & 1) != 0);
                        evenRowIsGreen = greenInRow;
                        break;
                    case BAYER_GBRG:
                        greenInRow = ((y & 1) != 0);
                        evenRowIsGreen = !greenInRow;
                        break;
                }
                for (int x = 0; x < W; x++)
                {
                    bool greenPix = ((((x & 1) == 0) && evenRowIsGreen) || (((x & 1) != 0) && !evenRowIsGreen));
                    bool redPix = !greenPix && greenInRow;
                    // Border pixels reach neighbours through RFZ, RFX and RFY, which mirror by one
                    // step and so land on a pixel of the same mosaic colour.
                    if (y == 0 || y == H - 1 || x == 0 || x == W - 1)
                    {
                        if (redPix)
                        {
                            tmp[y, x, 1] = (tmp[RFZ(y - 1), x, 1] + tmp[RFY(y + 1), x, 1] + tmp[y, RFZ(x - 1), 1] + tmp[y, RFX(x + 1), 1]) / 4;
                            tmp[y, x, 2] = (tmp[RFZ(y - 1), RFZ(x - 1), 2] + tmp[RFZ(y - 1), RFX(x + 1), 2]
                                + tmp[RFY(y + 1), RFZ(x - 1), 2] + tmp[RFY(y + 1), RFX(x + 1), 2]) / 4;
                        }
                        else if (greenPix)
                        {
                            if (greenInRow)
                            {
                                tmp[y, x, 0] = (tmp[y, RFZ(x - 1), 0] + tmp[y, RFX(x + 1), 0]) / 2;
                                tmp[y, x, 2] = (tmp[RFZ(y - 1), x, 2] + tmp[RFY(y + 1), x, 2]) / 2;
                            }
                            else
                            {
                                tmp[y, x, 0] = (tmp[RFZ(y - 1), x, 0] + tmp[RFY(y + 1), x, 0]) / 2;
                                tmp[y, x, 2] = (tmp[y, RFZ(x - 1), 2] + tmp[y, RFX(x + 1), 2]) / 2;
                            }
                        }
                        else // blue
                        {
                            tmp[y, x, 0] = (tmp[RFZ(y - 1), RFZ(x - 1), 0] + tmp[RFZ(y - 1), RFX(x + 1), 0]
                                + tmp[RFY(y + 1), RFZ(x - 1), 0] + tmp[RFY(y + 1), RFX(x + 1), 0]) / 4;
                            tmp[y, x, 1] = (tmp[RFZ(y - 1), x, 1] + tmp[RFY(y + 1), x, 1] + tmp[y, RFZ(x - 1), 1] + tmp[y, RFX(x + 1), 1]) / 4;
                        }
                    }
                    else
                    {
                        if (redPix)
                        {
                            // Every value averaged here is a sample native to its position (greens
                            // around red or blue, diagonals of the other colour), so filling tmp
                            // in scan order never reads an interpolated value.
                            tmp[y, x, 1] = (tmp[y-1, x, 1] + tmp[y+1, x, 1] + tmp[y, x-1, 1] + tmp[y, x+1, 1]) / 4;
                            tmp[y, x, 2] = (tmp[y-1, x-1, 2] + tmp[y-1, x+1, 2] + tmp[y+1, x-1, 2] + tmp[y+1, x+1, 2]) / 4;
                        }
                        else if (greenPix)
                        {
                            if (greenInRow)
                            {
                                // A green in a red row has red to its left and right and blue
                                // above and below; a green in a blue row has them the other way
                                // round.
                                tmp[y, x, 0] = (tmp[y, x - 1, 0] + tmp[y, x + 1, 0]) / 2;
                                tmp[y, x, 2] = (tmp[y - 1, x, 2] + tmp[y + 1, x, 2]) / 2;
                            }
                            else
                            {
                                tmp[y, x, 0] = (tmp[y - 1, x, 0] + tmp[y + 1, x, 0]) / 2;
                                tmp[y, x, 2] = (tmp[y, x-1, 2] + tmp[y, x+1, 2]) / 2;
                            }
                        }
                        else // blue
                        {
                            tmp[y, x, 0] = (tmp[y - 1, x - 1, 0] + tmp[y - 1, x + 1, 0] + tmp[y + 1, x - 1, 0] + tmp[y + 1, x + 1, 0]) / 4;
                            tmp[y, x, 1] = (tmp[y - 1, x, 1] + tmp[y + 1, x, 1] + tmp[y, x - 1, 1] + tmp[y, x + 1, 1]) / 4;
                        }

                    }
                }
            }
        }

        dst = new byte[3 * W * H];
        int dst_p = 0;
        // Scaling to 8 bits drops or adds low bits: a 12-bit 4080 >> 4 is 255, a 6-bit 63 << 2 is
        // 252.
        if (bitsPerPix >= 8)
        {
            int rshift = bitsPerPix - 8;
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    for (int z = 0; z < 3; z++)
                        dst[dst_p++] = (byte)(tmp[y, x, z] >> rshift);
        }
        else
        {
            int lshift = 8 - bitsPerPix;
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    for (int z = 0; z < 3; z++)
                        dst[dst_p++] = (byte)(tmp[y, x, z] << lshift);
        }

        return 0;
    }
    #endregion

    #region toplevel conversion utils
    public static bool IsBMPOrJPG(string fileName)
    {
        // Checks only the extension, in any letter case; .jpeg and names without an extension
        // return false.
        string ext = Path.GetExtension(fileName);
        return ext.ToUpper() == ".BMP" || ext.ToUpper() == ".JPG";
    }

    public static bool IsBGROrder(int format)
    {
        // True for the five BGR ids; loading and pattern generation use it to exchange R and B up
        // front so the RGB packers can serve these formats.
        return (format == BGR444_16 || format == BGR555_16 
            || format == BGR565_16 || format == BGR666_18
            || format == BGR888_24);
    }

    public static int ReadBMPOrJPG(FrameData frameData, string fileName)
    {
        // Loads without resizing or conversion, in BGR order when frameData.videoFormat is a BGR
        // id.
        return ReadBMPOrJPGIntoBuffer(frameData, fileName, IsBGROrder(frameData.videoFormat));
    }

    public static int ReadBMPOrJPG(FrameData frameData, string fileName, bool convert)
    {
        // No resize, rotation or overlap.
        return ReadBMPOrJPG(frameData, fileName, 0, 0, 0, convert);
    }

    public static int ReadBMPOrJPG(FrameData frameData, string fileName, int resizeX, int resizeY, 
        double degRotate, bool convert)
    {
        return ReadBMPOrJPG(frameData, fileName, resizeX, resizeY, degRotate, false, 0, convert);
    }
    
    public static int ReadBMPOrJPG(FrameData frameData, string fileName, int resizeX, int resizeY, 
        double degRotate, bool overlapEnable, int overlap, bool convert)
    {
        // The order matters: decode, resize or rotate, overlap, then pack into
        // frameData.videoFormat, since the middle steps assume three bytes per pixel.
        int rc;
        rc = ReadBMPOrJPG(frameData, fileName);
        if (rc < 0)
            return rc;

        // ResizeFrame runs when a rotation is asked for, or when both target sizes are positive
        // and differ from the decoded size; otherwise the image keeps its decoded size.
        if (degRotate > 0 || (resizeX > 0 && resizeY > 0 && (resizeX != frameData.X
            || resizeY != frameData.Y)))
        {
            rc = ResizeFrame(frameData, resizeX, resizeY, degRotate);
            if (rc < 0)
                return rc;
        }

        if (overlapEnable)
        {
            rc = BuildOverlapFrame(frameData, overlap);
            if (rc < 0)
                return rc;
        }

        // Without convert the frame stays RGB888 and 0 is returned.
        if (convert)
            rc = RGB888_To_FrameFormat(frameData);

        return rc;
    }

    public static int WriteBMPFromBuffer(FrameData frameData, string fileName)
    {
        // Writes fd.pixels, read as RGB888 with X*Y pixels, to a BMP: bytes are reordered to BGR
        // for GDI's Format24bppRgb, copied in row by row and saved through a 32-bit ARGB clone.
        // Any exception becomes ERR.RErr(-1).
        try
        {
            // convert RGB to BGR:
            byte[] bufBGR = new byte[frameData.pixels.Length];
            // bufBGR has the source's length; SwapRGB fills only its first 3*X*Y bytes.
            SwapRGB(frameData.pixels, frameData.X, frameData.Y, ref bufBGR);

            // Create an image
            System.Drawing.Bitmap m_bitmap = new System.Drawing.Bitmap
                (frameData.X, frameData.Y, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // Copy data into the image object
            System.Drawing.Imaging.BitmapData data = m_bitmap.LockBits(new Rectangle(0, 0, m_bitmap.Width, m_bitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite, m_bitmap.PixelFormat);
            IntPtr scanAddr = data.Scan0;
            // GDI rows are padded to a multiple of 4 bytes, so each row is copied to its stride.
            for (int i = 0; i < frameData.Y; i++)
                System.Runtime.InteropServices.Marshal.Copy(bufBGR, i * 3 * frameData.X, scanAddr + i * data.Stride, 3 * frameData.X);
            // UnlockBits comes before Clone and Save so the copied rows are written back to the
            // bitmap.
            m_bitmap.UnlockBits(data);

            // Save the image:
            using (System.Drawing.Bitmap bmp32 = m_bitmap.Clone(
                new System.Drawing.Rectangle(0, 0, m_bitmap.Width, m_bitmap.Height), 
                System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                bmp32.Save(fileName, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            m_bitmap.Dispose();
        }
        catch
        {
            return ERR.RErr(-1, "WriteBMPFromBuffer: can't write BMP file");
        }
        return 0;
    }

    public static int ReadBMPOrJPGIntoBuffer(FrameData frameData, string fileName, bool BGROrder)
    {
        // Decodes the first frame of a .bmp or .jpg with WPF, converts it to Rgb24 or Bgr24, and
        // stores a tightly packed copy and the file's modified time in frameData. A missing file
        // gives ERR.RErr(-105); other extensions and exceptions give ERR.RErr(-1).
        if (!File.Exists(fileName))
            return ERR.RErr(-105, "Can't open image file: " + fileName);
        try
        {
            // OnLoad caching reads the whole image while the decoder is constructed.
            Uri uri = new Uri(fileName, UriKind.RelativeOrAbsolute);

            BitmapSource image;
            string ext = Path.GetExtension(fileName);
            if (ext.ToUpper() == ".BMP")
                image = new BmpBitmapDecoder(uri, BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.OnLoad).Frames[0];
            else if (ext.ToUpper() == ".JPG")
                image = new JpegBitmapDecoder(uri, BitmapCreateOptions.PreservePixelFormat,
                    BitmapCacheOption.OnLoad).Frames[0];
            else
                return ERR.RErr(-1, "Image file must have .bmp or .jpg extension");

            FormatConvertedBitmap newFormatedBitmapSource = new FormatConvertedBitmap();
            // BitmapSource objects like FormatConvertedBitmap can only have their properties
            // changed within a BeginInit/EndInit block.
            newFormatedBitmapSource.BeginInit();
            newFormatedBitmapSource.Source = image;

            if (BGROrder)
                newFormatedBitmapSource.DestinationFormat = System.Windows.Media.PixelFormats.Bgr24;
            else
                newFormatedBitmapSource.DestinationFormat = System.Windows.Media.PixelFormats.Rgb24;

            newFormatedBitmapSource.EndInit();
            int W = newFormatedBitmapSource.PixelWidth;
            int H = newFormatedBitmapSource.PixelHeight;
            frameData.X = W;
            frameData.Y = H;
            // Both target formats are 24 bits, so bitsPerPixel becomes 24 and bytesPerLine 3*W.
            frameData.bitsPerPixel = newFormatedBitmapSource.Format.BitsPerPixel;
            frameData.bytesPerLine = frameData.X * frameData.bitsPerPixel / 8;
            int bytesPerPix = (frameData.bitsPerPixel + 7) / 8;
            byte[] pixelData = new byte[W * H * bytesPerPix];
            // A stride of W*3 yields rows with no padding, the layout every converter here
            // expects.
            newFormatedBitmapSource.CopyPixels(pixelData, W * bytesPerPix, 0);

            // X, Y and the line fields are already set if this fails, but pixels is only replaced
            // after the date has been read.
            if (BelriTia.FileIO.FileModifiedDate(fileName, out frameData.lastModifiedTime) < 0)
                return ERR.RErr(-105, "Can't read file modified date for: " + fileName);

            frameData.pixels = pixelData;
        }
        catch
        {
            return ERR.RErr(-1, "Error reading file: " + fileName);
        }
        return 0;
    }

    public static int BuildBMPFromFrameData(FrameData fd, ref Bitmap bmp)
    {
        // Builds a new 24-bit GDI bitmap from RGB888 fd.pixels, swapped to BGR; the caller owns
        // bmp and must dispose it, as ResizeFrame does.
        try
        {
            byte[] bufBGR = new byte[fd.pixels.Length];
            SwapRGB(fd.pixels, fd.X, fd.Y, ref bufBGR);

            // May not be properly aligned. Seems the Bitmap structure requires scan lines are Dword aligned
            // https://social.msdn.microsoft.com/Forums/vstudio/en-US/8731e767-d28c-4bda-baf6-2e9afd1d8b69/gdi-bitmap-scanline-padding-problem?forum=csharpgeneral
            bmp = new Bitmap(fd.X, fd.Y, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height), // lock entire bitmap for write access 
                System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);
            int LineSize = 3 * fd.X;
            // X=640 gives 1920 bytes, a multiple of 4, so rows match the stride and one copy
            // suffices; X=641 gives 1923 and needs a copy per row.
            if ((LineSize & 3) != 0) // not DWORD aligned, copy line by line
            {
                for (int i = 0; i < fd.Y; i++) // row by row
                {
                    IntPtr destPtr = new IntPtr(data.Scan0.ToInt64() + i * data.Stride);
                    System.Runtime.InteropServices.Marshal.Copy(bufBGR, i * LineSize, destPtr, LineSize);
                }
            }
            else // DWORD aligned, one block copy
                System.Runtime.InteropServices.Marshal.Copy(bufBGR, 0, data.Scan0, fd.pixels.Length);

            bmp.UnlockBits(data);
            return 0;
        }
        catch
        {
            return ERR.RErr(-1, "BuildBMPFromFrameData: error building BMP from frame data.");
        }
    }

    public static int LoadBMPIntoFrameData(Bitmap bmp, FrameData fd)
    {
        // Reverse of BuildBMPFromFrameData: copies a 24-bit bitmap into a new fd.pixels without
        // row padding and swaps BGR to RGB in place. Only X, Y and bytesPerLine are set;
        // videoFormat and bitsPerPixel keep their values.
        try
        {
            // lock entire bitmap
            System.Drawing.Imaging.BitmapData data = bmp.LockBits(
                new Rectangle(0, 0, bmp.Width, bmp.Height), 
                System.Drawing.Imaging.ImageLockMode.ReadOnly, bmp.PixelFormat);
            int LineSize = 3 * bmp.Width;
            int srcSize = bmp.Width * bmp.Height*3;

            fd.pixels = new byte[srcSize];
            fd.bytesPerLine = LineSize;
            fd.X = bmp.Width;
            fd.Y = bmp.Height;

            if ((fd.bytesPerLine & 3) != 0) // not DWORD aligned, copy line by line
            {
                for (int i = 0; i < fd.Y; i++) // row by row
                    System.Runtime.InteropServices.Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + i * data.Stride),
                        fd.pixels, i*fd.bytesPerLine, fd.bytesPerLine);
            }
            else // DWORD aligned, one block copy
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0, fd.pixels, 0, fd.pixels.Length);

            bmp.UnlockBits(data);

            // The in-place swap works because SwapRGB reads each pixel before writing it.
            SwapRGB(fd.pixels, fd.X, fd.Y, ref fd.pixels);

            return 0;
        }
        catch
        {
            return ERR.RErr(-1, "LoadBMPIntoFrameData: error building frame data structure.");
        }
    }

    private void TestSaveBMP()
    {
        // Fills a 640x480 Bgr565 buffer with a checkerboard of 10-pixel cells, choosing one of
        // four fixed two-byte values by the parity of x/10 and y/10, and encodes it as a BMP in
        // the current directory.
        int W = 640;
        int H = 480;
        int bytesPerPix = 2;
        int lineSize = bytesPerPix * W;
        byte[] pBuf = new byte[H * lineSize];

        for (int x = 0; x < W; x++)
            for (int y = 0; y < H; y++)
            {
                if (((x / 10) & 1) == 0)
                    if (((y / 10) & 1) == 0)
                    {
                        // 2*W*y + 2*x addresses pixel (x, y) at two bytes per pixel.
                        pBuf[2 * W * y + 2 * x] = 0xff;
                        pBuf[2 * W * y + 2 * x + 1] = 0xff;
                    }
                    else
                    {
                        pBuf[2 * W * y + 2 * x] = 0xf8;
                        pBuf[2 * W * y + 2 * x + 1] = 0x00;
                    }
                else if (((y / 10) & 1) == 0)
                {
                    pBuf[2 * W * y + 2 * x] = 0x07;
                    pBuf[2 * W * y + 2 * x + 1] = 0xe0;
                }
                else
                {
                    pBuf[2 * W * y + 2 * x] = 0x00;
                    pBuf[2 * W * y + 2 * x + 1] = 0x1f;
                }
            }

        System.Windows.Media.Imaging.BitmapPalette myPalette =
            new System.Windows.Media.Imaging.BitmapPalette(
                new System.Collections.Generic.List<System.Windows.Media.Color> { 
                    System.Windows.Media.Colors.Red, System.Windows.Media.Colors.Blue, System.Windows.Media.Colors.Green });
        System.Windows.Media.Imaging.BitmapSource bmp =
             System.Windows.Media.Imaging.BitmapSource.Create(
                 W, H, 96, 96, System.Windows.Media.PixelFormats.Bgr565, myPalette, pBuf, lineSize);

        System.IO.FileStream stream = new System.IO.FileStream("pelnofen640x480_565_2.bmp", System.IO.FileMode.Create);
        System.Windows.Media.Imaging.BmpBitmapEncoder encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
        encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
        encoder.Save(stream);
    }

    public static int ResizeFrame(FrameData srcFd, int newWidth, int newHeight, double degRotate)
    {
        // Resizes in place by passing srcFd as the destination too.
        return ResizeFrame(srcFd, newWidth, newHeight, degRotate, srcFd);
    }

    public static int ResizeFrame(FrameData srcFd, int newWidth, int newHeight, double degRotate,
        FrameData dstFd)
    {
        try
        {
            // Round trip through GDI: the frame becomes a Bitmap, is resized by
            // BelriTia.ImageHandling.ResizeImage when the size changes, and is loaded back into
            // dstFd, which may be srcFd.
            Bitmap curBmp = null;
            int rc = BuildBMPFromFrameData(srcFd, ref curBmp);
            if (rc < 0)
                return rc;
            // When the size is unchanged the bitmap goes straight back, so degRotate reaches
            // ResizeImage only together with a size change.
            if (srcFd.X != newWidth || srcFd.Y != newHeight)
            {
                Bitmap origBmp = curBmp;
                curBmp = (Bitmap) BelriTia.ImageHandling.ResizeImage(origBmp, newWidth, newHeight, degRotate);
                // The original bitmap is disposed as soon as the resized one exists; the using
                // block disposes whichever bitmap remains.
                origBmp.Dispose();
            }
            using (curBmp)
                return LoadBMPIntoFrameData(curBmp, dstFd);
        }
        catch
        {
            return ERR.RErr(-1, "ResizeFrame: error resizing image frame.");
        }
    }

    public static double MaxBytesPerPixel(int format)
    {
        // Bytes per pixel on the widest row: 4:2:0 odd rows carry chroma, so YUV420_8 needs 2 and
        // YUV420_10 2.5 there against averages of 1.5 and 1.875; every other format has equal
        // rows.
        if (format == YUV420_8 || format == YUV420S_8)
            return 2.0;
        else if (format == YUV420_10 || format == YUV420S_10)
            return 2.5;
        else
            return AvgBytesPerPixel(format);
    }

    public static double AvgBytesPerPixel(int format)
    {
        // Bytes per pixel averaged over the frame, so a frame takes W*H times this: RGB666 at 2.25
        // gives 18 bytes for W=8, and YUV420_10's 1.875 averages a 5-bytes-per-4 even row with a
        // 5-bytes-per-2 odd row. Unknown ids give 0.
        if (format == RGB565_16 || format == BGR565_16 || format == BGR555_16 || format == BGR444_16)
            return 2;
        else if (format == RGB666_18 || format == BGR666_18)
            return 2.25;
        else if (format == RGB666_24 || format == RGB888_24 || format == BGR888_24)
            return 3;
        else if (format == RGB101010_30)
            return 3.75;
        else if (format == RGB121212_36)
            return 4.5;
        else if (format == YUV422_10_12)
            return 3;
        else if (format == YUV422_12)
            return 3;
        else if (format == YUV420_8)
            return 1.5;
        else if (format == YUV420_10)
            return 1.875;
        else if (format == YUV420S_8)
            return 1.5;
        else if (format == YUV420S_10)
            return 1.875;
        else if (format == YUV420L_8)
            return 1.5;
        else if (format == YUV422_8)
            return 2;
        else if (format == YUV422_10)
            return 2.5;
        else if (format == RAW6)
            return 0.75f;
        else if (format == RAW7)
            return 0.875f;
        else if (format == RAW8)
            return 1;
        else if (format == RAW10)
            return 1.25;
        else if (format == RAW12)
            return 1.5;
        else if (format == RAW14)
            return 1.75;
        else if (format == RAW6_BAYER)
            return 0.75;
        else if (format == RAW7_BAYER)
            return 0.875;
        else if (format == RAW8_BAYER)
            return 1;
        else if (format == RAW10_BAYER)
            return 1.25;
        else if (format == RAW12_BAYER)
            return 1.5;
        else if (format == RAW14_BAYER)
            return 1.75;
        else
            return 0;
    }

    public static int BitsPerPixel(int format)
    {
        // Fixed bits per pixel for formats whose rows are all alike; the 4:2:0 ids other than
        // YUV420L_8 differ between even and odd rows and return -1, and unknown ids return 0.
        // YUV422_12 and YUV422_10_12 report 24 because a pixel pair takes 6 bytes.
        if (format == RGB565_16 || format == BGR565_16 || format == BGR555_16 || format == BGR444_16)
            return 16;
        else if (format == RGB666_18 || format == BGR666_18)
            return 18;
        else if (format == RGB666_24 || format == RGB888_24 || format == BGR888_24)
            return 24;
        else if (format == RGB101010_30)
            return 30;
        else if (format == RGB121212_36)
            return 36;
        else if (format == YUV422_10_12)
            return 24;
        else if (format == YUV422_12)
            return 24;
        else if (format == YUV420_8)
            return -1;
        else if (format == YUV420_10)
            return -1;
        else if (format == YUV420S_8)
            return -1;
        else if (format == YUV420S_10)
            return -1;
        else if (format == YUV420L_8)
            return 12;
        else if (format == YUV422_8)
            return 16;
        else if (format == YUV422_10)
            return 20;
        else if (format == RAW6)
            return 6;
        else if (format == RAW7)
            return 7;
        else if (format == RAW8)
            return 8;
        else if (format == RAW10)
            return 10;
        else if (format == RAW12)
            return 12;
        else if (format == RAW14)
            return 14;
        else if (format == RAW6_BAYER)
            return 6;
        else if (format == RAW7_BAYER)
            return 7;
        else if (format == RAW8_BAYER)
            return 8;
        else if (format == RAW10_BAYER)
            return 10;
        else if (format == RAW12_BAYER)
            return 12;
        else if (format == RAW14_BAYER)
            return 14;
        else
            return 0;
    }

    public static int BuildOverlapFrame(FrameData frameData, int overlap)
    {
        // Widens an RGB888 frame by 2*overlap columns by splitting it at W/2 and repeating the
        // centre band, so the left half runs overlap pixels past the middle and the right half
        // starts overlap pixels before it. Zero leaves the frame as it is; a negative value or one
        // above W/2 fails with -108.
        int input_W = frameData.X;
        int input_H = frameData.Y;
        byte[] pixelData = frameData.pixels;

        if (overlap == 0)
            return 0;
        if (overlap < 0)
            return ERR.RErr(-108, "Overlap setting cannot be negative");
        if (overlap > input_W / 2)
            return ERR.RErr(-108, "Overlap setting is too large");

        byte[] outPixelData = 
            new byte[3*(input_W+2*overlap)*input_H];
        int outIdx = 0;
        int inIdx = 0;
        int left_skip = 3*(input_W / 2 - overlap);
        int left_copy_to = 3 * (input_W / 2 + overlap);
        int right_copy_from = 3 * input_W;

        // left:
        for (int h = 0; h < input_H; h++)
        {
            for (int w = 0; w < left_copy_to; w++)
                outPixelData[outIdx++] = pixelData[inIdx++];
            // Rewinds the input by 2*overlap pixels to column W/2-overlap; with W=8 and overlap=1
            // each output row is columns 0-4 followed by 3-7, ten pixels.
            inIdx -= (3 * 2 * overlap);
            for (int w = left_skip; w < right_copy_from; w++)
                outPixelData[outIdx++] = pixelData[inIdx++];
        }

        frameData.pixels = outPixelData;
        frameData.X += 2*overlap;
        return 0;
    }

    public static int RGB888_To_FrameFormat(FrameData fd, int videoFormat)
    {
        // Sets the target format, then converts.
        fd.videoFormat = videoFormat;
        return RGB888_To_FrameFormat(fd);
    }

    public static int RGB888_To_FrameFormat(FrameData fd)
    {
        int rc;
        // Expects fd.pixels as RGB888, with R and B already exchanged for BGR ids, and replaces it
        // with the packed form of fd.videoFormat, setting bitsPerPixel and bytesPerLine. Returns
        // 0, a packer's negative code, or -1 for unknown formats and exceptions.
        int videoFormat = fd.videoFormat;
        byte[] pixels = fd.pixels;
        int W = fd.X;
        int H = fd.Y;

        // noConvert frames, such as the CTS test buffer, are already packed; only their length is
        // checked against W*H*bitsPerPixel/8, so 1920x1080 at 10 bits must be 2592000 bytes.
        if (fd.noConvert)
        {
            int fileSize = W * H * fd.bitsPerPixel / 8;
            if (pixels.Length != fileSize)
                return ERR.RErr(-1, "RGB888_To_FrameFormat: noConvert frame has incorrect length ");
        }
        else
        {
            try
            {
                // The four 16-bit ids share the RGB packers; RGB565_16 and BGR565_16 get the same
                // 565 layout.
                if (videoFormat == RGB565_16 || videoFormat == BGR565_16 
                    || videoFormat == BGR555_16 || videoFormat == BGR444_16)
                {
                    if (videoFormat == BGR555_16)
                        rc = RGB888_24_To_RGB555_16(pixels, W, H, ref fd.pixels);
                    else if (videoFormat == BGR444_16)
                        rc = RGB888_24_To_RGB444_16(pixels, W, H, ref fd.pixels);
                    else
                        rc = RGB888_24_To_RGB565_16(pixels, W, H, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = 16;
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == RGB666_18 || videoFormat == BGR666_18)
                {
                    rc = RGB888_24_To_RGB666_18(pixels, W, H, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = 18;
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == RGB666_24 || videoFormat == RGB888_24 
                    || videoFormat == BGR888_24)
                {
                    // 24-bit formats keep the RGB888 buffer unchanged.
                    fd.bitsPerPixel = 24;
                    fd.bytesPerLine = 3 * W;
                    fd.pixels = pixels;
                }
                else if (videoFormat == RGB101010_30)
                {
                    rc = RGB888_24_To_RGB101010_30(pixels, W, H, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = 30;
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == RGB121212_36)
                {
                    rc = RGB888_24_To_RGB121212_36(pixels, W, H, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = 36;
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == YUV422_10_12)
                {
                    rc = RGB888_24_To_YUV422_12(pixels, W, H, true, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = 24;
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == YUV422_12)
                {
                    rc = RGB888_24_To_YUV422_12(pixels, W, H, false, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = 24;
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == YUV420_8)
                {
                    // YUV420_8 and YUV420S_8 differ only in shiftChroma; bytesPerLine receives the
                    // returned even-row length.
                    rc = RGB888_24_To_YUV420_8(pixels, W, H, false, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = -1; // this is not a simple 1 pix = some bits
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == YUV420_10)
                {
                    rc = RGB888_24_To_YUV420_10(pixels, W, H, false, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = -1; // this is not a simple 1 pix = some bits
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == YUV420S_8)
                {
                    rc = RGB888_24_To_YUV420_8(pixels, W, H, true, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = -1; // this is not a simple 1 pix = some bits
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == YUV420S_10)
                {
                    rc = RGB888_24_To_YUV420_10(pixels, W, H, true, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = -1; // this is not a simple 1 pix = some bits
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == YUV420L_8)
                {
                    rc = RGB888_24_To_YUV420L_8(pixels, W, H, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = 12;
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == YUV422_8)
                {
                    rc = RGB888_24_To_YUV422_8(pixels, W, H, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = 16;
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == YUV422_10)
                {
                    rc = RGB888_24_To_YUV422_10(pixels, W, H, ref fd.pixels);
                    if (rc < 0)
                        return rc;
                    fd.bitsPerPixel = 20;
                    fd.bytesPerLine = rc;
                }
                else if (videoFormat == RAW6)
                {
                    // The raw and Bayer helpers set fd.pixels, bitsPerPixel and bytesPerLine
                    // themselves.
                    rc = RGB888_To_Raw(fd, pixels, W, H, 6);
                    if (rc < 0)
                        return rc;
                }
                else if (videoFormat == RAW7)
                {
                    rc = RGB888_To_Raw(fd, pixels, W, H, 7);
                    if (rc < 0)
                        return rc;
                }
                else if (videoFormat == RAW8)
                {
                    rc = RGB888_To_Raw(fd, pixels, W, H, 8);
                    if (rc < 0)
                        return rc;
                }
                else if (videoFormat == RAW10)
                {
                    rc = RGB888_To_Raw(fd, pixels, W, H, 10);
                    if (rc < 0)
                        return rc;
                }
                else if (videoFormat == RAW12)
                {
                    rc = RGB888_To_Raw(fd, pixels, W, H, 12);
                    if (rc < 0)
                        return rc;
                }
                else if (videoFormat == RAW14)
                {
                    rc = RGB888_To_Raw(fd, pixels, W, H, 14);
                    if (rc < 0)
                        return rc;
                }
                else if (videoFormat == RAW6_BAYER)
                {
                    rc = RGB888_to_RawBayer(fd, pixels, W, H, 6);
                    if (rc < 0)
                        return rc;
                }
                else if (videoFormat == RAW7_BAYER)
                {
                    rc = RGB888_to_RawBayer(fd, pixels, W, H, 7);
                    if (rc < 0)
                        return rc;
                }
                else if (videoFormat == RAW8_BAYER)
                {
                    rc = RGB888_to_RawBayer(fd, pixels, W, H, 8);
                    if (rc < 0)
                        return rc;
                }
                else if (videoFormat == RAW10_BAYER)
                {
                    rc = RGB888_to_RawBayer(fd, pixels, W, H, 10);
                    if (rc < 0)
                        return rc;
                }
                else if (videoFormat == RAW12_BAYER)
                {
                    rc = RGB888_to_RawBayer(fd, pixels, W, H, 12);
                    if (rc < 0)
                        return rc;
                }
                else if (videoFormat == RAW14_BAYER)
                {
                    rc = RGB888_to_RawBayer(fd, pixels, W, H, 14);
                    if (rc < 0)
                        return rc;
                }
                else
                    return -1;
            }
            catch
            {
                return -1;
            }
        }

        return 0;
    }

    // defines if FrameDataToBMP can support this format for decoding
    public static bool VideoFormatDecodeSupported(int format)
    {
        // True only for the listed packed RGB and BGR ids; YUV, raw, Bayer and DSC ids return
        // false.
        return (format == RGB565_16 || format == RGB666_18 || format == RGB666_24 || format == RGB888_24
            || format == BGR565_16 || format == BGR555_16 || format == BGR444_16
            || format == BGR666_18 || format == BGR888_24
            || format == RGB101010_30 || format == RGB121212_36);
    }

    public static int DeinterleaveRGB888Frame(FrameData fd, bool leftFirst, bool pixDeinterleave, bool lineDeinterleave)
    {
        // Splits an RGB888 frame whose columns or rows alternate between two sources into two
        // halves: pixel mode sends even and odd columns of each row to separate halves, line mode
        // sends even rows to the top half and odd rows to the bottom. Exactly one mode must be
        // set, and the split dimension must be even.
        int X = fd.X;
        int Y = fd.Y;
        byte[] pixels = fd.pixels;

        if (3 * X * Y != pixels.Length)
            return ERR.RErr(-1, "DeinterleaveRGB888Frame: error inconsistent FrameData settings");
        if (pixDeinterleave == lineDeinterleave)
            return ERR.RErr(-1, "DeinterleaveRGB888Frame: error inconsistent deinterleave arguments");

        byte[] dst = new byte[pixels.Length];
        if (pixDeinterleave)
        {
            if ((X & 1) != 0)
                return ERR.RErr(-1, "DeinterleaveRGB888Frame: frame width must be an even number of pixels");
            for (int y = 0; y < Y; y++)
            {
                int s0 = 3 * X * y;
                int s1 = s0 + 3;
                int d0 = 3 * X * y;
                int d1 = d0 + 3 * X / 2;
                // The two destination starts pass through BelriTia.Util.Swap with !leftFirst,
                // which decides which half receives the even columns.
                BelriTia.Util.Swap(ref d0, ref d1, !leftFirst);

                // For X=4 a source row p0 p1 p2 p3 becomes p0 p2 | p1 p3; s0 and s1 each step over
                // the other stream's pixel.
                for (int x = 0; x < X / 2; x++)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        dst[d0++] = pixels[s0++];
                        dst[d1++] = pixels[s1++];
                    }
                    s0 += 3;
                    s1 += 3;
                }
            }
        }
        else if (lineDeinterleave)
        {
            if ((Y & 1) != 0)
                return ERR.RErr(-1, "DeinterleaveRGB888Frame: frame height must be an even number of pixels");
            for (int y = 0; y < Y/2; y++)
            {
                // For Y=4, rows 0 and 2 go to rows 0 and 1, and rows 1 and 3 to rows 2 and 3.
                int s0 = 3 * X * (2*y);
                int s1 = s0 + 3*X;
                int d0 = 3 * X * y;
                int d1 = d0 + 3 * X * Y / 2;
                BelriTia.Util.Swap(ref d0, ref d1, !leftFirst);

                Array.Copy(pixels, s0, dst, d0, 3 * X);
                Array.Copy(pixels, s1, dst, d1, 3 * X);
            }
        }
        fd.pixels = dst;
        return 0;
    }

    public static int FrameFormat_To_RGB888(FrameData fd, int videoFormat, bool inPlaceOK)
    {
        // Sets the source format, then converts to RGB888.
        fd.videoFormat = videoFormat;
        return FrameFormat_To_RGB888(fd, inPlaceOK);
    }

    public static int FrameFormat_To_RGB888(FrameData fd, bool inPlaceOK)
    {
        int rc = 0;
        // Unpacks fd.pixels from fd.videoFormat into RGB888, then marks the frame RGB888_24 with
        // 24 bits and 3*W bytes per line. Returns the unpacker's result, which may be a positive
        // line size or a negative code, -196 for an unhandled format, or -1 on an exception.
        int videoFormat = fd.videoFormat;
        byte[] pixels = fd.pixels;
        int W = fd.X;
        int H = fd.Y;

        try
        {
            // RGB888_24 and RGB666_24 share one stored layout of three bytes per pixel.
            if (videoFormat == RGB888_24)
            {
                // inPlaceOK lets the frame keep its current array; otherwise fd gets a fresh copy
                // and the old array is left untouched.
                if (!inPlaceOK)
                {
                    fd.pixels = new byte[pixels.Length];
                    Array.Copy(pixels, fd.pixels, pixels.Length);
                }
            }
            else if (videoFormat == RGB666_24)
            {
                if (!inPlaceOK)
                {
                    fd.pixels = new byte[pixels.Length];
                    Array.Copy(pixels, fd.pixels, pixels.Length);
                }
            }
            else if (videoFormat == RGB666_18)
            {
                rc = RGB666_18_To_RGB888_24(pixels, W, H, ref fd.pixels);
            }
            else if (videoFormat == RGB101010_30)
            {
                rc = RGB101010_30_To_RGB888_24(pixels, W, H, ref fd.pixels);
            }
            else if (videoFormat == RGB121212_36)
            {
                rc = RGB121212_36_To_RGB888_24(pixels, W, H, ref fd.pixels);
            }
            else if (videoFormat == RGB565_16)
            {
                rc = RGB565_16_To_RGB888_24(pixels, W, H, ref fd.pixels);
            }
            else if (videoFormat == BGR444_16)
            {
                rc = RGB444_16_To_RGB888_24(pixels, W, H, ref fd.pixels);
                // BGR ids unpack with the RGB layout, then swap bytes 0 and 2 in the new buffer to
                // reach R,G,B order.
                SwapRGB888Components(fd.pixels, W, H, true, ref fd.pixels);
            }
            else if (videoFormat == BGR555_16)
            {
                rc = RGB555_16_To_RGB888_24(pixels, W, H, ref fd.pixels);
                SwapRGB888Components(fd.pixels, W, H, true, ref fd.pixels);
            }
            else if (videoFormat == BGR565_16)
            {
                rc = RGB565_16_To_RGB888_24(pixels, W, H, ref fd.pixels);
                SwapRGB888Components(fd.pixels, W, H, true, ref fd.pixels);
            }
            else if (videoFormat == BGR666_18 )
            {
                rc = RGB666_18_To_RGB888_24(pixels, W, H, ref fd.pixels);
                if (rc >= 0)
                    SwapRGB888Components(fd.pixels, W, H, true, ref fd.pixels);
            }
            else if (videoFormat == BGR888_24)
            {
                // With inPlaceOK the swap works in the existing array; otherwise
                // SwapRGB888Components creates its own output array.
                if (!inPlaceOK)
                    fd.pixels = new byte[pixels.Length];
                SwapRGB888Components(pixels, W, H, inPlaceOK, ref fd.pixels);
            }
            else if (videoFormat == RAW6_BAYER)
                rc = ExtractBayerToRGB888(pixels, W, H, fd.bayerType, 6, ref fd.pixels);
            else if (videoFormat == RAW7_BAYER)
                rc = ExtractBayerToRGB888(pixels, W, H, fd.bayerType, 7, ref fd.pixels);
            else if (videoFormat == RAW8_BAYER)
                rc = ExtractBayerToRGB888(pixels, W, H, fd.bayerType, 8, ref fd.pixels);
            else if (videoFormat == RAW10_BAYER)
                rc = ExtractBayerToRGB888(pixels, W, H, fd.bayerType, 10, ref fd.pixels);
            else if (videoFormat == RAW12_BAYER)
                rc = ExtractBayerToRGB888(pixels, W, H, fd.bayerType, 12, ref fd.pixels);
            else if (videoFormat == RAW14_BAYER)
                rc = ExtractBayerToRGB888(pixels, W, H, fd.bayerType, 14, ref fd.pixels);
            else if (videoFormat == YUV420L_8 || videoFormat == YUV420_8 
                || videoFormat == YUV420S_8 || videoFormat == YUV420_10
                || videoFormat == YUV420S_10 || videoFormat == YUV422_8
                || videoFormat == YUV422_10 || videoFormat == YUV422_12 
                || videoFormat == YUV422_10_12)
                rc = YUV_To_RGB888_24(pixels, videoFormat, W, H, ref fd.pixels);
            else
                return -196;
            // The metadata below is rewritten only when the unpack succeeded.
            if (rc < 0)
                return rc;
            fd.videoFormat = RGB888_24;
            fd.bitsPerPixel = 24;
            fd.bytesPerLine = 3 * W;
        }
        catch
        {
            return -1;
        }
        return rc;
    }

    #endregion

    #region test pattern gen
    /// <summary>
    /// Largest valid column and row indices for RFX and RFY; shared by every caller and rewritten
    /// by each ExtractBayerToRGB888 call.
    /// </summary>
    public static int m_maxX = 0, m_maxY = 0;

    /// <summary>
    /// Recognises SOLID_r_g_b in any letter case with exactly four fields, each parsed by
    /// BelriTia.Util.ParseIntRadix; clr is set only on success, with alpha 0xff. Values are cast to
    /// byte, keeping their low 8 bits, so 256 becomes 0.
    /// </summary>
    public static bool IsSolidTestPatName(string patName, ref System.Windows.Media.Color clr)
    {
        // SOLID_<r>_<g>_<b>
        string[] strs = patName.Split('_');
        // A name without an underscore is rejected here.
        if (strs == null || strs.Length <= 1)
            return false;
        if (strs[0].ToUpper() == "SOLID" && strs.Length == 4)
        {
            int r = 0, g = 0, b = 0;
            if (!BelriTia.Util.ParseIntRadix(strs[1], ref r))
                return false;
            if (!BelriTia.Util.ParseIntRadix(strs[2], ref g))
                return false;
            if (!BelriTia.Util.ParseIntRadix(strs[3], ref b))
                return false;
            clr = System.Windows.Media.Color.FromArgb(0xff, (byte)r, (byte)g, (byte)b);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Recognises RAMP, RAMP_hv and RAMP_hv_clr: hv bit 1 enables a horizontal ramp and bit 0 a
    /// vertical one, clr bits 2, 1, 0 enable red, green and blue. The defaults, horizontal (2) and
    /// all colours (7), are written to the ref arguments even when the name does not match; fields
    /// after the third are ignored.
    /// </summary>
    public static bool IsRampTestPatName(string patName, ref int hvMask, ref int clrMask)
    {
        clrMask = 0x07;
        hvMask = 0x02;
        string[] strs = patName.Split('_');
        if (strs == null)
            return false;
        if (strs[0].ToUpper() == "RAMP")
        {
            if (strs.Length == 1)
                return true;
            if (!BelriTia.Util.ParseIntRadix(strs[1], ref hvMask))
                return false;
            // hv outside 0..3 or clr outside 0..7 rejects the name.
            if (hvMask < 0 || hvMask > 3)
                return false;
            if (strs.Length == 2)
                return true;
            if (!BelriTia.Util.ParseIntRadix(strs[2], ref clrMask))
                return false;
            if (clrMask < 0 || clrMask > 7)
                return false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Recognises GRID with up to four numbers: hw1 and hw2 are the lit and dark column widths,
    /// thk1 and thk2 the lit and dark row heights, as BuildTestPatFrame uses them. The defaults are
    /// 1, 9, 1, 9.
    /// </summary>
    public static bool IsGridTestPatName(string patName, ref int hw1, ref int hw2, ref int thk1, ref int thk2)
    {
        int idx = 1;
        hw1 = 1;
        hw2 = 9;
        thk1 = 1;
        thk2 = 9;
        string[] strs = patName.Split('_');
        if (strs == null)
            return false;
        if (strs[0].ToUpper() == "GRID")
        {
            if (strs.Length == 1)
                return true;
            if (!BelriTia.Util.ParseIntRadix(strs[idx++], ref hw1))
                return false;
            // One number sets all four: GRID_2 gives 2, 2, 2, 2.
            hw2 = thk1 = thk2 = hw1;
            if (strs.Length == 2)
                return true;
            if (!BelriTia.Util.ParseIntRadix(strs[idx++], ref hw2))
                return false;
            // Two numbers serve for rows too: GRID_1_4 gives columns and rows of 1 lit and 4 dark;
            // a third number then replaces only thk1.
            thk1 = hw1;
            thk2 = hw2;
            if (strs.Length == 3)
                return true;
            if (!BelriTia.Util.ParseIntRadix(strs[idx++], ref thk1))
                return false;
            if (strs.Length == 4)
                return true;
            if (!BelriTia.Util.ParseIntRadix(strs[idx++], ref thk2))
                return false;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks a name without keeping its description.
    /// </summary>
    public static bool IsTestPatName(string patName)
    {
        TestPatDesc desc;
        return IsTestPatName(patName, false, out desc);
    }

    /// <summary>
    /// Builds a TestPatDesc from a pattern name: testPat 0 is solid, 2 ramp and 3 grid, with
    /// colours in clr and parameters in darg or iarg as BuildTestPatFrame reads them. reverseRGB
    /// exchanges red and blue for BGR targets. Null or unrecognised names return false with desc
    /// left as a new TestPatDesc.
    /// </summary>
    public static bool IsTestPatName(string patName, bool reverseRGB, out TestPatDesc desc)
    {
        System.Windows.Media.Color tmpClr = new System.Windows.Media.Color();
        int hvMask = 0, clrMask = 0;
        int hw1 = 0, hw2 = 0, thk1 = 0, thk2 = 0;

        desc = new TestPatDesc();
        if (patName == null)
            return false;

        // ZEROS, in any letter case, is solid black.
        if (patName.ToUpper() == "ZEROS")
        {
            desc.testPat = 0; // solid
            desc.name = patName;
            desc.clr = new System.Windows.Media.Color[] { 
                System.Windows.Media.Color.FromArgb(0xff, 0x00, 0x00, 0x00) };
        }
        else if (IsSolidTestPatName(patName, ref tmpClr))
        {
            if (reverseRGB)
            {
                byte tmp = tmpClr.R;
                tmpClr.R = tmpClr.B;
                tmpClr.B = tmp;
            }
            desc.testPat = 0; // solid
            desc.name = patName;
            desc.clr = new System.Windows.Media.Color[] { tmpClr };
        }
        else if (IsRampTestPatName(patName, ref hvMask, ref clrMask))
        {
            bool incrRed = (clrMask >> 2 & 1) != 0;
            bool incrGreen = (clrMask >> 1 & 1) != 0;
            bool incrBlue = (clrMask & 1) != 0;
            bool horRamp = (hvMask >> 1 & 1) != 0;
            bool verRamp = (hvMask & 1) != 0;
            // swap incrRed and incrBlue if we are swapping the R and B pixels
            if (reverseRGB)
            {
                bool tmp = incrRed;
                incrRed = incrBlue;
                incrBlue = tmp;
            }
            desc.testPat = 2; // ramp
            desc.name = patName;
            desc.clr = new System.Windows.Media.Color[] {
                System.Windows.Media.Color.FromArgb(0xff, 0x00, 0x00, 0x00) };
            // darg[0..2] are per-column increments of R, G, B and darg[3..5] per-row increments,
            // each 0 or 1; starting from black, a horizontal ramp on a 256-wide frame runs 0..255.
            desc.darg = new double[6];
            desc.darg[0] = incrRed && horRamp ? 1 : 0;
            desc.darg[1] = incrGreen && horRamp ? 1 : 0;
            desc.darg[2] = incrBlue && horRamp ? 1 : 0;
            desc.darg[3] = incrRed && verRamp ? 1 : 0;
            desc.darg[4] = incrGreen && verRamp ? 1 : 0;
            desc.darg[5] = incrBlue && verRamp ? 1 : 0;
        }
        else if (IsGridTestPatName(patName, ref hw1, ref hw2, ref thk1, ref thk2))
        {
            desc.testPat = 3; // grid
            desc.name = patName;
            desc.clr = new System.Windows.Media.Color[] { 
                System.Windows.Media.Color.FromArgb(0xff, 0xff, 0xff, 0xff), 
                System.Windows.Media.Color.FromArgb(0xff, 0x00, 0x00, 0x00) };
            // iarg layout read by BuildTestPatFrame: [0] and [1] lit and dark widths for line rows
            // (100 and 0, so those rows are fully lit), [2] and [3] lit and dark column widths,
            // [4] and [5] starting phases, [6] and [7] lit and dark row heights, [8] an offset
            // added to the row phase.
            desc.iarg = new int[9];
            desc.iarg[0] = 100;
            desc.iarg[1] = 0;
            desc.iarg[2] = hw1;
            desc.iarg[3] = hw2;
            desc.iarg[4] = 0;
            desc.iarg[5] = 0;
            desc.iarg[6] = thk1;
            desc.iarg[7] = thk2;
            desc.iarg[8] = 0;
        }
        else
            return false;

        return true;
    }
    #endregion

    // pat gen assist functions
    #region pat gen assist functions
    public static int LCM(int x, int y)
    {
        // Recursive least common multiple: divides out the smallest common factor and recurses,
        // returning x*y once none is shared. LCM(10, 8) = 2*LCM(5, 4) = 40; LCM(12, 8) =
        // 2*2*LCM(3, 2) = 24.
        int min = Math.Min(x, y);
        for (int i = 2; i <= min; i++)
            if (x % i == 0 && y % i == 0)
            {
                return i * LCM(x / i, y / i);
            }
        return (x * y);
    }

    public static void BuildCTSLkupTables(out int[] bytesPerWord, out int[] pixPerWord)
    {
        // For depths 4..39, the smallest whole number of bytes that holds a whole number of
        // pixels: 10 bits gives 5 bytes and 4 pixels, 12 bits 3 bytes and 2 pixels. Entries 0..3
        // stay 0.
        bytesPerWord = new int[40];
        pixPerWord = new int[40];
        for (int i = 4; i < 40; i++)
        {
            int cmp = LCM(i, 8);
            bytesPerWord[i] = cmp / 8;
            pixPerWord[i] = cmp / i;
        }
    }

    public static byte[] BuildCTSTestImageBuffer(int HActive, int VActive, int bitsPerPix)
    {
        // Builds a packed frame of eight vertical bars, each filled with one constant byte from
        // CTS_40bit_colors, so the bars are byte-exact at any pixel depth; a word is the LCM of
        // the depth and 8 bits.
        int bitsPerWord = LCM(bitsPerPix, 8);
        int bytesPerWord = bitsPerWord / 8;
        int pixPerWord = bitsPerWord / bitsPerPix;

        // Words per line; the first seven bars get nWord40Per8 words each and the last takes the
        // rest. HActive=1920 at 10 bits gives 480 words, 60 per bar, the last bar 480-420 = 60
        // words, 2400 bytes per line.
        int nWord8Denoising = HActive / pixPerWord;
        int nWord40Per8 = nWord8Denoising / 8; // round down
        int nBytesIn320Pix = nWord40Per8 * bytesPerWord;
        int nBytesIn320Colors = (nWord8Denoising - 7 * nWord40Per8) * bytesPerWord;

        byte[] CTS_40bit_colors = { 0xaa, 0x33, 0xF0, 0x7F, 0x55, 0xCC, 0x0F, 0x80 };

        // The bar sections of a row add up to nWord8Denoising*bytesPerWord bytes, so the loops
        // fill buf exactly.
        byte[] buf = new byte[nWord8Denoising * bytesPerWord * VActive];
        int buf_idx = 0;
        for (int v = 0; v < VActive; v++)
        {
            for (int colIdx = 0; colIdx < 8; colIdx++)
            {
                // handling round down - fill remaining bytes with last color:
                int bytesPerSection = (colIdx < 7) ? nBytesIn320Pix : nBytesIn320Colors;
                for (int i=0; i<bytesPerSection; i++)
                    buf[buf_idx++] = CTS_40bit_colors[colIdx];
            }
        }

        return buf;
    }
    #endregion

    // test pattern generator
    #region test pattern generator
    public static int BuildTestPatFrame(FrameData frameData, string patName)
    {
        // Generates with R and B exchanged for BGR ids so the RGB packers produce the right
        // channel order.
        return BuildTestPatFrame(patName, frameData, IsBGROrder(frameData.videoFormat));
    }

    public static int BuildTestPatFrame(string patName, FrameData frameData,
        bool reverseRGB)
    {
        // Renders a named pattern as RGB888 into frameData.pixels at the frame's current X by Y;
        // here H is the width and V the height. Size and format fields keep their values except in
        // the packed CTS branch.
        int idx = 0;
        int H = frameData.X;
        int V = frameData.Y;
        int outFileSize = 3 * H * V;
        TestPatDesc desc;
        if (!IsTestPatName(patName, reverseRGB, out desc))
            return ERR.RErr(-1, "Unknown test pattern: " + patName);

        byte[] buf = new byte[outFileSize];
        // testPat 4 writes a packed buffer directly and sets noConvert, so RGB888_To_FrameFormat
        // only checks its length.
        if (desc.testPat == 4) // 40 bit CTS pattern
        {
            int bitsPerPixel = BitsPerPixel(frameData.videoFormat);
            frameData.pixels = BuildCTSTestImageBuffer(H, V, bitsPerPixel);
            frameData.noConvert = true;
            frameData.bitsPerPixel = bitsPerPixel;
            frameData.bytesPerLine = (H * bitsPerPixel) / 8;
            return 0;
        }
        else if (desc.testPat == 0) // solid
        {
            for (int v = 0; v < V; v++)
                for (int h = 0; h < H; h++)
                {
                    buf[idx++] = desc.clr[0].R;
                    buf[idx++] = desc.clr[0].G;
                    buf[idx++] = desc.clr[0].B;
                }
        }
        else if (desc.testPat == 2) // ramp
        {
            // Each row starts at the base colour plus v times the vertical increments, then adds
            // the horizontal increments column by column.
            for (int v = 0; v < V; v++)
            {
                double r = desc.clr[0].R + v * desc.darg[3];
                double g = desc.clr[0].G + v * desc.darg[4];
                double b = desc.clr[0].B + v * desc.darg[5];
                for (int h = 0; h < H; h++)
                {
                    buf[idx++] = (byte)r;
                    buf[idx++] = (byte)g;
                    buf[idx++] = (byte)b;
                    r += desc.darg[0];
                    g += desc.darg[1];
                    b += desc.darg[2];
                }
            }
        }
        else if (desc.testPat == 3) // grid
        {
            int lineFGSize = desc.iarg[0];
            int lineBGSize = desc.iarg[1];
            int gridFGSize = desc.iarg[2];
            int gridBGSize = desc.iarg[3];
            int lineStart = desc.iarg[4];
            int gridStart = desc.iarg[5];
            int VFGSize = desc.iarg[6];
            int VBGSize = desc.iarg[7];
            int Seed = desc.iarg[8];
            int lineBlock = lineFGSize + lineBGSize;
            int gridBlock = gridFGSize + gridBGSize;
            int VBlock = VFGSize + VBGSize;

            for (int v = 0; v < V; v++)
            {
                // Rows with (v mod VBlock)+Seed below VFGSize are line rows, fully lit with the
                // default 100/0 widths. Default GRID has VBlock 10, so every tenth row is white
                // and other rows have every tenth column white, a one-pixel grid on a 10-pixel
                // pitch.
                bool onLine = (v % VBlock) + Seed < VFGSize;
                int HTotal = onLine ? lineStart : gridStart;
                int HCompSize = onLine ? lineFGSize : gridFGSize;
                int Block = onLine ? lineBlock : gridBlock;
                for (int h = 0; h < H; h++)
                {
                    int clrIdx = (HTotal < HCompSize) ? 0 : 1;
                    buf[idx++] = desc.clr[clrIdx].R;
                    buf[idx++] = desc.clr[clrIdx].G;
                    buf[idx++] = desc.clr[clrIdx].B;
                    // HTotal counts the position inside the current lit-plus-dark period.
                    HTotal = (HTotal + 1) % Block;
                }
            }
        }
        
        frameData.pixels = buf;
        return 0;
    }
    #endregion

    /// <summary>
    /// Display names indexed by BAYER_GRBG through MONOCHROME, values 0 to 4.
    /// </summary>
    public static string[] BAYER_TYPE_NAMES = new string[] 
    {
        "GRBG",
        "RGGB",
        "BGGR",
        "GBRG",
        "Monochrome"
    };
}
