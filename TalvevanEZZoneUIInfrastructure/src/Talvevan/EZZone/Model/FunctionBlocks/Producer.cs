namespace Talvevan.EZZone.Model.FunctionBlocks
{
    /// <summary>
    /// An output of a function block.
    /// </summary>
    public class Producer : IProducer
    {
        #region Fields

        private readonly string textKey;
        private bool inUse;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Producer"/> class.
        /// </summary>
        /// <param name="producerSourceId">The source id.</param>
        /// <param name="functionBlock">The block.</param>
        /// <param name="memberId">The member holding the value.</param>
        /// <param name="textKey">The key of the output's name text, null when the source id names it.</param>
        public Producer(int producerSourceId, IFunctionBlock functionBlock, int memberId, string textKey)
        {
            this.ProducerSourceID = producerSourceId;
            this.FunctionBlock = functionBlock;
            this.MemberID = memberId;
            this.textKey = textKey;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the block the output belongs to.
        /// </summary>
        public IFunctionBlock FunctionBlock { get; private set; }

        /// <summary>
        /// Sets a value indicating whether the output's value keeps being read.
        /// </summary>
        public bool FunctionBlocksInUse
        {
            set
            {
                IFeature feature = this.FunctionBlock.Device.Feature(this.FunctionBlock.FunctionBlockID, this.FunctionBlock.Instance);
                if (value != this.inUse && feature.MemberIds.Contains(this.MemberID))
                {
                    this.inUse = value;
                    if (value)
                    {
                        feature.Member(this.MemberID).InUse();
                    }
                    else
                    {
                        feature.Member(this.MemberID).NotInUse();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the block's instance.
        /// </summary>
        public int Instance
        {
            get { return this.FunctionBlock.Instance; }
        }

        /// <summary>
        /// Gets the member holding the output's value.
        /// </summary>
        public int MemberID { get; private set; }

        /// <summary>
        /// Gets the output's source id.
        /// </summary>
        public int ProducerSourceID { get; private set; }

        #endregion Properties
    }
}
