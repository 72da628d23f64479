/*
 * Plain data holders for a sector 0 layout: CSCSSector0 owns one Block1 and one Block2 instance
 * for its whole lifetime, Block1 carrying an initial and a surname, Block2 a numeric id plus a raw
 * text field.
 */
namespace Jalnovel.Apps.OperatorIdCardManager.Models
{
    /// <summary>
    /// Like Sector0Structure, Block1 and Block2 each keep one block object.
    /// </summary>
    public class CSCSSector0
    {
        public CSCSSector0Block1 Block1
        { get; } = new CSCSSector0Block1();

        public CSCSSector0Block2 Block2
        { get; } = new CSCSSector0Block2();

        public CSCSSector0()
        {
        }
    }

    public class CSCSSector0Block1
    {
        public char initial
        { get; set; }

        public string surname
        { get; set; }

        public CSCSSector0Block1()
        {
            // '\0' marks that no initial has been set yet.
            initial = '\0';
            surname = null;
        }

    }

    public class CSCSSector0Block2
    {
        public uint CSCSID
        { get; set; }

        public string Undecoded
        {get; set;  }

        public CSCSSector0Block2()
        {
            CSCSID = 0;
            Undecoded = null;
        }
    }



}
