namespace NOTP01
{
    /// <summary>
    /// A running record number: each record written adds one and takes the new value.
    /// </summary>
    public class ControlSeqCounter
    {
        public int Sequence { get; private set; }

        public void Add()
        {
            Sequence++;
        }
    }
}
