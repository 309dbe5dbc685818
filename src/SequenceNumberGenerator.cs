namespace GALBERIX.Monitoring.Utility
{
    /// <summary>
    /// Sequence number generator.
    /// </summary>
    public sealed class SequenceNumberGenerator
    {
        /// <summary>
        /// The max sequence number.
        /// </summary>
        public const int MAX_SEQUENCE_NUM = 65535;

        private readonly object m_lock = new object();
        private int m_sequenceNumber = 0;

        private static readonly SequenceNumberGenerator m_instance =
            new SequenceNumberGenerator();

        /// <summary>
        /// Get the sequence number.
        /// </summary>
        public ushort SequenceNumber
        {
            // Last value generated, or 0 before the first call and after Reset.
            get { return (ushort)this.m_sequenceNumber; }
        }

        /// <summary>
        /// Get the singleton instance of the sequence number generator.
        /// </summary>
        public static SequenceNumberGenerator Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Create instance of <see cref="SequenceNumberGenerator"/>.
        /// </summary>
        private SequenceNumberGenerator()
        {
        }

        /// <summary>
        /// Generate next sequence number.
        /// </summary>
        /// <returns>Next sequence number.</returns>
        public ushort Gennerate()
        {
            lock (this.m_lock)
            {
                ++this.m_sequenceNumber;
                // Skips 0 on wrap-around: after 65535 the next value is 1, so Gennerate never
                // returns 0.
                if (this.m_sequenceNumber % 65536 == 0)
                    this.m_sequenceNumber = 1;

                return (ushort)this.m_sequenceNumber;
            }
        }

        /// <summary>
        /// Reset the sequence number.
        /// </summary>
        public void Reset()
        {
            // After Reset the next Gennerate returns 1.
            System.Threading.Interlocked.Exchange(ref this.m_sequenceNumber, 0);
        }
    }
}
