/*
 * Checks whether a product option is licensed for a device serial number. The serial number plus a
 * bit for the option form a seed, which GenLicenseString expands through PNIterate into five hex
 * words. The option is accepted when any line of a text file in the application folder starts with
 * that string, ignoring case. With create set, a missing string is appended together with a
 * comment naming the option.
 */
using System;

namespace BelriTia
{
    class License
    {
        public const Int32 LICENSE_OPTION_OUTPUT_DDR = 0;
        public const Int32 LICENSE_OPTION_DSI = 1;
        public const Int32 LICENSE_OPTION_CSI = 2;
        public const Int32 LICENSE_OPTION_REMOTE_CONTROL = 3;
        public const Int32 LICENSE_OPTION_DIGRF = 4;
        public const Int32 LICENSE_OPTION_CSI_COMPRESSION = 5;
        public const Int32 LICENSE_OPTION_64MVEC = 6;
        public const Int32 LICENSE_OPTION_MPHY = 7;
        public const Int32 LICENSE_OPTION_DUALIF = 8;
        public const Int32 LICENSE_OPTION_VX1 = 9;
        public const Int32 LICENSE_OPTION_DPHY_ULTRA_HS = 10;
        public const Int32 LICENSE_OPTION_DSC = 11;
        public const Int32 LICENSE_OPTION_DPHY_GEN = 12;
        public const Int32 LICENSE_OPTION_CPHY_GEN = 13;
        public const Int32 LICENSE_OPTION_DPHY_DECODE = 14;

		/// <summary>
		/// Steps a shift register held in the pair x, y, which start as seed and seed + 1. It
		/// returns x as it was at the start of the last step, so iter 1 returns seed itself and
		/// iter 0 returns 0.
		/// </summary>
		private static UInt32 PNIterate(UInt32 seed, Int32 iter)
        {
            UInt32 x = 0;
            UInt32 z = 0;
            UInt32 y = 0;
            UInt32 rand = 0;

            x = seed;
            y = seed + 1;
            for (Int32 i = 0; i < iter; i++)
            {
                rand = x;
                z = x ^ ((x >> 1) | ((y & 0x1) << 31));
                x = (y & 0x7fffffff) | ((z & 0x1) << 31);
                y = (z >> 1);
            }
            return rand;
        }

        private static String GenLicenseString(UInt32 seed)
        {
            UInt32[] rand = new UInt32[5];
            // Each word comes from the same seed after a different fixed number of steps and is
            // XORed with a fixed pattern. The five 8-digit words joined by spaces make a
            // 44-character string.
            Int32[] iter = new Int32[5] { 15114, 12980, 16743, 11589, 14311 };
            String s = "";

            for (Int32 i = 0; i < 5; i++)
            {
                rand[i] = PNIterate(seed, iter[i]);
                rand[i] ^= 0xff00ff00;
                s += rand[i].ToString("X8");
                if (i < 4)
                {
                    s += " ";
                }
            }
            return s;
        }

        public static Boolean CheckLicenseOption(Int32 serNum, Int32 optionNum, Boolean create)
        {
            // A serial number of 0 allows every option.
            if (serNum == 0)
            {
                return true; //  Means serial number wasn't read and is no limit
            }
            // Option n sets bit n + 16 on top of the serial number; for example, serial 1234 with
            // option 2 gives 1234 | 0x40000.
            String licenseString = GenLicenseString((UInt32)serNum | (((UInt32)1) << (optionNum + 16)));
            String fn = FileIO.AppDir() + "\\PELNOFENLicense.txt";
            String[] allowed = FileIO.SplitFileByLine(fn);
            if (allowed == null)
            {
                allowed = new String[0];
            }
            for (Int32 i = 0; i < allowed.Length; i++)
            {
                // Only the start of the line has to match, so trailing text such as the appended
                // comment is allowed. Shorter lines, including the padding lines from
                // SplitFileByLine, are skipped.
                if (   allowed[i].Length >= licenseString.Length 
                    && allowed[i].ToUpper().Substring(0, licenseString.Length) == licenseString)
                {
                    return true;
                }
            }
            // No license.  Add it
            if (create)
            {
                String optionTag = null;
                Util.FindIntFieldNameInClass(new License(), optionNum, ref optionTag);
                String opt = String.Format("   // Serial #{0}, option {1} ({2})", serNum, optionNum, optionTag);
                FileIO.FileAppendString(fn, licenseString + opt, true);
                return true;
            }
            return false;
        }
    }
}
