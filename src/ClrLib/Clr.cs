/*
 * Shared static palette for the application's UI, plus two helpers that scale a color and measure
 * its brightness. Many fields are set from the named base colors above them. Static field
 * initializers run in textual order, so a base color must be declared before any field that copies
 * it, or the copy gets an empty color. Because Color is a value type, each field holds its own
 * copy, so assigning a new value to a base color later does not change the fields set from it.
 */
using System.Drawing;
// Clr (color) class providing constants used by various parts of the application
namespace ClrLib
{
    public class Clr
    {
        public static Color LightText = Color.FromArgb(255, 255, 240);
        public static Color PaleYellow = Color.FromArgb(255, 255, 200);

        public static Color LightBlueGreen = Color.FromArgb(0x78, 0xA0, 0xB4);
        public static Color LightBlue = Color.FromArgb(0x82, 0xa0, 0xAA);
        public static Color BlueGreen = Color.FromArgb(0x46, 0x6e, 0x82);
        public static Color DarkBlueGreen = Color.FromArgb(50, 80, 100);
        public static Color DullRed = Color.FromArgb(179, 64, 84);

        // Default UI colors
        public static Color LightGreenBlue = Color.FromArgb(120, 140, 130);
        public static Color LightGreenBlue2 = Color.FromArgb(100, 120, 120);

        /// <summary>
        /// The Default* set copies the base colors once, when the type is first initialized. The
        /// matching unprefixed fields below are separate, so changing one set leaves the other as
        /// it was.
        /// </summary>
        public static Color DefaultFormBgClr = LightGreenBlue;
        public static Color DefaultFormFgClr = LightText;
        public static Color DefaultButtonBgClr = LightGreenBlue2;
        public static Color DefaultButtonFgClr = LightText;
        public static Color DefaultMenuBgClr = BlueGreen;
        public static Color DefaultMenuItemBgClr = DarkBlueGreen;
        public static Color DefaultMenuItemFgClr = LightText;
        public static Color DefaultMenuItemHiliteBgClr = DullRed;
        public static Color DefaultMenuItemHiliteFgClr = LightText;
        public static Color DefaultTabTextClr = LightText;
        public static Color DefaultTabBgClr = DarkBlueGreen;
        public static Color DefaultTabHiliteBgClr = DullRed;
        public static Color DefaultTabHiliteTextClr = LightText;

        /// <summary>
        /// Unlike the other form and button colors, FormBgClr is its own literal, so it starts out
        /// different from DefaultFormBgClr.
        /// </summary>
        public static Color FormBgClr = Color.FromArgb(96, 135, 146);
        public static Color FormFgClr = LightText;
        public static Color ButtonBgClr = LightGreenBlue2;
        public static Color ButtonFgClr = LightText;
        public static Color ListBoxFgClr = Color.Black;
        public static Color ListBoxBgClr = Color.White;

        public static Color MenuBgClr = BlueGreen;
        public static Color MenuItemBgClr = DarkBlueGreen;
        public static Color MenuItemFgClr = LightText;
        public static Color MenuItemHiliteBgClr = DullRed;  
        public static Color MenuItemHiliteFgClr = LightText;
        public static Color ToolStripBorderClr = Color.FromArgb ( 165, 165, 165 );
        public static Color ToolStripSeparatorClr = Color.FromArgb ( 160, 170, 170 );

        public static Color ChildBgClr = Color.LightSteelBlue;

        public static Color TabPageBgClr = LightBlue;
        /// <summary>
        /// This copies MenuItemFgClr, so it depends on that field being declared above it.
        /// </summary>
        public static Color TabTextClr = MenuItemFgClr;
        public static Color TabBgClr = TabPageBgClr;
        public static Color TabHiliteBgClr = DullRed;
        public static Color TabHiliteTextClr = LightText;

        public static Color ConnectBgClr = ChildBgClr;
        public static Color ConnectFgClr = Color.Black;
        public static Color ConnectButtonClr = LightBlue;

        public static Color GridHdrBgClr = BlueGreen;
        public static Color GridHdrFgClr = LightText;
        public static Color GridBg1Clr = Color.White;
        public static Color GridBg2Clr = Color.FromArgb ( 220, 220, 220 );
        public static Color GridFgClr = Color.FromArgb ( 17, 66, 32 );
        public static Color GridTriggerBgClr = Color.FromArgb ( 150, 10, 120 );
        public static Color GridTriggerFgClr = Color.White;
        public static Color GridCursor1BgClr = Color.FromArgb ( 100, 100, 255 );
        public static Color GridCursor1FgClr = Color.White;
        public static Color GridCursor2BgClr = Color.FromArgb ( 50, 150, 50 );
        public static Color GridCursor2FgClr = Color.White;
        public static Color GridHiliteClr = Color.FromArgb ( 240, 250, 150 );
        public static Color GridSelectClr = Color.FromArgb ( 190, 210, 240 );

        public static Color CursorPanelBgClr = Color.FromArgb ( 210, 230, 220 );
        public static Color CursorPanelFgClr = Color.FromArgb ( 70, 70, 70 );

        // Scale a color by a 0 to 1.0 value
        public static Color ScaleClr(Color clr, double scale)
        {
            double colorR = clr.R * scale;
            if (colorR > 255) 
            colorR = 255;

            double colorG = clr.G * scale;
            if (colorG > 255) 
            colorG = 255;

            double colorB = clr.B * scale;
            if (colorB > 255) 
            colorB = 255;
            // The three-argument FromArgb sets alpha to 255, so any transparency in the input
            // color is lost.
            return Color.FromArgb((int) colorR, (int) colorG, (int) colorB);
        }

        // obtain grayscale Y value from a color
        public static double Y( Color clr )
        {
            // This is an unweighted mean of the three channels, scaled to 0..1, since 765 is 3 ×
            // 255. White gives 1.0, and pure red (255, 0, 0) gives about 0.333.
            return (clr.R + clr.G + clr.B)/765.0;
        }
    }
}
