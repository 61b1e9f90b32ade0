/*
 * Maps each named PageSize to a width and height as an XSize in units of 1/72 inch, as the inline
 * inch notes show (612 x 792 for 8.5 x 11 in). It also defines PdfSharpException, an Exception
 * subclass whose three constructors pass their arguments straight to the matching base
 * constructors. Both types carry ComVisible(false), so COM clients do not see them. The converter
 * keeps no state: one switch returns a new XSize on each call and throws for any value it has no
 * case for.
 */
using System;
using System.Runtime.InteropServices;
using PdfSharp.Drawing;

namespace PdfSharp
    {
    /// <summary>
    /// Enables conversion from PdfSharp.PageSize to PdfSharp.Drawing.Size.
    /// </summary>
    [ComVisible(false)]
    public static class PageSizeConverter
    {
        /// <summary>
        /// Converts a PageSize value to a Size value.
        /// </summary>
        public static XSize ToSize(PdfSharp.PageSize value)
        {
            // The first XSize argument is the width and the second the height, so every case is
            // portrait except Ledger and Crown, whose width is the larger value.
            switch (value)
            {
                // Each step down the A series halves the previous size along its long side, so a
                // size's height equals the next larger size's width: A1 is 1684 x 2384 and A0 is
                // 2384 wide. The RA and B cases below follow the same rule.
                case PageSize.A0:
                    return new XSize(2384, 3370);

                case PageSize.A1:
                    return new XSize(1684, 2384);

                case PageSize.A2:
                    return new XSize(1191, 1684);

                case PageSize.A3:
                    return new XSize(842, 1191);

                case PageSize.A4:
                    return new XSize(595, 842);

                case PageSize.A5:
                    return new XSize(420, 595);

                case PageSize.RA0:
                    return new XSize(2438, 3458);

                case PageSize.RA1:
                    return new XSize(1729, 2438);

                case PageSize.RA2:
                    return new XSize(1219, 1729);

                case PageSize.RA3:
                    return new XSize(865, 1219);

                case PageSize.RA4:
                    return new XSize(609, 865);

                case PageSize.RA5:
                    return new XSize(433, 609);

                case PageSize.B0:
                    return new XSize(2835, 4008);

                case PageSize.B1:
                    return new XSize(2004, 2835);

                case PageSize.B2:
                    return new XSize(1417, 2004);

                case PageSize.B3:
                    return new XSize(1001, 1417);

                case PageSize.B4:
                    return new XSize(709, 1001);

                case PageSize.B5:
                    return new XSize(499, 709);

                case PageSize.Quarto:
                    return new XSize(576, 720);

                case PageSize.Foolscap:
                    return new XSize(576, 936);          // 8 x 13 in

                case PageSize.Executive:
                    return new XSize(540, 720);

                case PageSize.GovernmentLetter:
                    return new XSize(576, 756);

                case PageSize.Letter:
                    return new XSize(612, 792); // 8.5 x 11 in

                case PageSize.Legal:
                    return new XSize(612, 1008);        // 8.5 x 14 in

                // Ledger and Tabloid use the same two numbers swapped, giving one landscape page
                // and one portrait page.
                case PageSize.Ledger:
                    return new XSize(1224, 792);

                case PageSize.Tabloid:
                    return new XSize(792, 1224);

                case PageSize.Post:
                    return new XSize(1126, 1386);

                // Crown is the only case besides Ledger whose width exceeds its height.
                case PageSize.Crown:
                    return new XSize(1440, 1080);

                case PageSize.LargePost:
                    return new XSize(1188, 1512);

                case PageSize.Demy:
                    return new XSize(1260, 1584);

                case PageSize.Medium:
                    return new XSize(1296, 1656);

                case PageSize.Royal:
                    return new XSize(1440, 1800);

                case PageSize.Elephant:
                    return new XSize(1565, 2016);

                case PageSize.DoubleDemy:
                    return new XSize(1692, 2520);

                case PageSize.QuadDemy:
                    return new XSize(2520, 3240);

                // STMT and Statement return the same 396 x 612 size, so either name gives an
                // identical page.
                case PageSize.STMT:
                    return new XSize(396, 612);

                case PageSize.Folio:
                    return new XSize(612, 936);

                case PageSize.Statement:
                    return new XSize(396, 612);

                case PageSize.Size10x14:
                    return new XSize(720, 1008);

                // Any PageSize value without a case, including an integer cast to the enum outside
                // its named members, ends here and raises ArgumentException naming the value
                // parameter instead of returning an empty size.
                default:
                    throw new ArgumentException("Invalid PageSize.", "value");
            }
        }
    }
    }


namespace PdfSharp
{
    /// <summary>
    /// The base exception type for all PDFsharp exceptions.
    /// </summary>
    [ComVisible(false)]
    public class PdfSharpException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfSharpException"/> class.
        /// </summary>
        public PdfSharpException()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfSharpException"/> class.
        /// </summary>
        public PdfSharpException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfSharpException"/> class.
        /// </summary>
        public PdfSharpException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

}
