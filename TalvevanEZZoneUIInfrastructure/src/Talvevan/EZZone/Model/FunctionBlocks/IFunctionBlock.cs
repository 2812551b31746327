namespace Talvevan.EZZone.Model.FunctionBlocks
{
    using System.Collections.Generic;

    /// <summary>
    /// One instance of a function block class of a device.
    /// </summary>
    public interface IFunctionBlock
    {
        /// <summary>
        /// Gets the block's inputs.
        /// </summary>
        IEnumerable<Consumer> Consumers { get; }

        /// <summary>
        /// Gets the device the block is in.
        /// </summary>
        IDevice Device { get; }

        /// <summary>
        /// Gets the name the block is shown with when it has one.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the block's class id.
        /// </summary>
        int FunctionBlockID { get; }

        /// <summary>
        /// Sets a value indicating whether the block's members keep being read.
        /// </summary>
        bool FunctionBlocksInUse { set; }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        int Instance { get; }

        /// <summary>
        /// Gets how many instances of the block each plug-in module has.
        /// </summary>
        int InstancesPerModule { get; }

        /// <summary>
        /// Gets the name the user gave the block, null when it has none.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets a value indicating whether the block is wired on the canvas (an input is connected).
        /// </summary>
        bool OnCanvas { get; }

        /// <summary>
        /// Gets the block's outputs.
        /// </summary>
        IList<IProducer> Producers { get; }

        /// <summary>
        /// Gets the number of the plug-in module the instance is on.
        /// </summary>
        int Slot { get; }
    }
}
