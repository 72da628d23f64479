namespace Jalnovel.Apps.OperatorIdCardManager.Models
{
    /// <summary>
    /// Holds the blocks of sector 0; each property keeps one block object, so values set through
    /// it are kept.
    /// </summary>
    public class Sector0Structure
    {
        public Sector0Block1 Block1
        { get; } = new Sector0Block1();

        public Sector0Block2 Block2
        { get; } = new Sector0Block2();

        public Sector0Structure()
        {
        }
    }

    /// <summary>
    /// Holds the surname from sector 0 block 1.
    /// </summary>
    public class Sector0Block1
    {
        public string OperatorSurname
        { get; set; }

        public Sector0Block1()
        {
            OperatorSurname = null;
        }

    }

    public class Sector0Block2
    {
        public string OperatorForename
        { get; set; }

        public Sector0Block2()
        {
            OperatorForename = null;

        }
    }
}
