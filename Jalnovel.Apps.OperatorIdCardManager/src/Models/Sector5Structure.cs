using System.Linq;

namespace Jalnovel.Apps.OperatorIdCardManager.Models
{
    /// <summary>
    /// Receives the decoded Data from Operator Card Sector 5 blocks 20,21 ,22 and 23 (4) and forms it into a structure
    /// </summary>
    public class Sector5Structure
    {
        /// <summary>
        /// Each property keeps one block, so what is assigned through these properties persists.
        /// </summary>
        public Sector5Block20 Block20
        { get; } = new Sector5Block20();

        public Sector5Block21 Block21
        { get; } = new Sector5Block21();
        public Sector5Block22 Block22
        { get; } = new Sector5Block22();

        public Sector5Structure()
        {
        }

    }


    /// <summary>
    /// Structure for block 20 (elv1 , eav1 , operator 1 id ) 
    /// </summary>
    public class Sector5Block20
    {
        

        public ulong Customer1OperatorId
        { get; set; }

        public ushort Customer1Id
        { get; set; }

        public ushort Customer1EAV
        { get; set; }

        public ushort Customer1ELV
        { get; set; }

        public byte  blank
        { get; set; }

        /// <summary>
        /// Matches byte 15 of block 20, which JalnovelCard requires to be 1.
        /// </summary>
        public byte TypeOfCard
        { get; set; }


        public Sector5Block20()
        {
            Customer1OperatorId = 0;
            Customer1Id = 0;
            Customer1EAV = 0;
            Customer1ELV = 0;
            blank = 0;
            TypeOfCard = 0;
        }
    }
    
    /// <summary>
    /// Second customer slot, same field sizes, with a 2-byte blank at the end.
    /// </summary>
    public class Sector5Block21
    {
        public ulong Customer2OperatorId
        { get; set; }

        public ushort Customer2Id
        { get; set; }

        public ushort Customer2EAV
        { get; set; }

        public ushort Customer2ELV
        { get; set; }

        public ushort blank
        { get; set; }


        public Sector5Block21()
        {
            Customer2OperatorId = 0;
            Customer2Id = 0;
            Customer2EAV = 0;
            Customer2ELV = 0;
            blank = 0;
        }

    }
    
    /// <summary>
    /// Third customer slot, same layout as block 21.
    /// </summary>
    public class Sector5Block22
    {
        public ulong Customer3OperatorId { get; set; }

        public ushort Customer3Id { get; set; }

        public ushort Customer3EAV { get; set; }

        public ushort Customer3ELV { get; set; }

        public ushort blank { get; set; }

        public Sector5Block22()
        {
            Customer3OperatorId = 0;
            Customer3Id = 0;
            Customer3EAV = 0;
            Customer3ELV = 0;
            blank = 0;
        }

    }

}
