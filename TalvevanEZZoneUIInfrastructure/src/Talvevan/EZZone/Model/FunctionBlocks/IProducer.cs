namespace Talvevan.EZZone.Model.FunctionBlocks
{
    /// <summary>
    /// An output of a function block.
    /// </summary>
    public interface IProducer
    {
        /// <summary>
        /// Gets the block the output belongs to.
        /// </summary>
        IFunctionBlock FunctionBlock { get; }

        /// <summary>
        /// Gets the block's instance.
        /// </summary>
        int Instance { get; }

        /// <summary>
        /// Gets the member holding the output's value.
        /// </summary>
        int MemberID { get; }

        /// <summary>
        /// Gets the output's source id, which is also the text id of its name.
        /// </summary>
        int ProducerSourceID { get; }
    }
}
