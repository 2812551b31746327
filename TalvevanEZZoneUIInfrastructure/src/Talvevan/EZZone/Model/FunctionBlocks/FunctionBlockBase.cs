namespace Talvevan.EZZone.Model.FunctionBlocks
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A function block: one instance of a function block class. Its outputs (producers) are its
    /// read-only numbers, its inputs (consumers) its member references.
    /// </summary>
    public class FunctionBlockBase : IFunctionBlock
    {
        #region Fields

        private readonly IFeature feature;
        private List<IProducer> producers;
        private bool inUse;

        #endregion Fields

        #region Constructors

        internal FunctionBlockBase(IDevice device, int functionBlockId, int instance)
        {
            this.Device = device;
            this.FunctionBlockID = functionBlockId;
            this.Instance = instance;
            this.feature = device.Feature(functionBlockId, instance);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the block's member references, each an input.
        /// </summary>
        public IEnumerable<Consumer> Consumers
        {
            get { return this.LoadedMembers.Where(m => m.Type == MemberType.CMI).Select(m => new Consumer(m)).ToList(); }
        }

        /// <summary>
        /// Gets the device the block is in.
        /// </summary>
        public IDevice Device { get; private set; }

        /// <summary>
        /// Gets the name the block is shown with: the name the user gave it.
        /// </summary>
        public string DisplayName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the block's class id.
        /// </summary>
        public int FunctionBlockID { get; private set; }

        /// <summary>
        /// Sets a value indicating whether the block's members keep being read.
        /// </summary>
        public bool FunctionBlocksInUse
        {
            set
            {
                if (value != this.inUse)
                {
                    this.inUse = value;
                    foreach (IMember member in this.LoadedMembers)
                    {
                        if (value)
                        {
                            member.InUse();
                        }
                        else
                        {
                            member.NotInUse();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public int Instance { get; private set; }

        /// <summary>
        /// Gets how many instances of the block each plug-in module has (see <see cref="ShowModuleNumber"/>), else 1.
        /// </summary>
        public int InstancesPerModule
        {
            get
            {
                int perModule;
                return ShowModuleNumber.ShowModuleNumberFunctionBlocks.TryGetValue(this.FunctionBlockID, out perModule) ? perModule : 1;
            }
        }

        /// <summary>
        /// Gets the value of the block's first string member, null when it has none.
        /// </summary>
        public string Name
        {
            get { return this.LoadedMembers.Where(m => m.Type == MemberType.String).Select(m => m.ValueAsString).FirstOrDefault(); }
        }

        /// <summary>
        /// Gets a value indicating whether an input of the block is connected.
        /// </summary>
        public bool OnCanvas
        {
            get { return this.Consumers.Any(c => c.IsConnected); }
        }

        /// <summary>
        /// Gets the block's read-only numbers, each an output whose source id is its name's text id.
        /// </summary>
        public IList<IProducer> Producers
        {
            get
            {
                return this.producers ?? (this.producers = this.LoadedMembers
                    .Where(m => m.Type == MemberType.Value && !m.Writable)
                    .Select(m => (IProducer)new Producer(m.NameId, this, m.MemberId, null))
                    .ToList());
            }
        }

        /// <summary>
        /// Gets the number of the plug-in module the instance is on, counting from 1.
        /// </summary>
        public int Slot
        {
            get { return ((this.Instance - 1) / this.InstancesPerModule) + 1; }
        }

        /// <summary>
        /// Gets the members, reading those not read yet.
        /// </summary>
        private IList<IMember> LoadedMembers
        {
            get
            {
                this.feature.Load(false);
                return this.feature.Members;
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// A cascade loop.
    /// </summary>
    public class CascadeBlock : FunctionBlockBase
    {
        internal CascadeBlock(IDevice device, int functionBlockId, int instance)
            : base(device, functionBlockId, instance)
        {
        }
    }

    /// <summary>
    /// A control loop.
    /// </summary>
    public class ControlLoop2Block : FunctionBlockBase
    {
        internal ControlLoop2Block(IDevice device, int functionBlockId, int instance)
            : base(device, functionBlockId, instance)
        {
        }
    }

    /// <summary>
    /// An input of a function block: a member reference to the output it takes its value from.
    /// </summary>
    public class Consumer
    {
        private readonly IMember member;

        internal Consumer(IMember member)
        {
            this.member = member;
        }

        /// <summary>
        /// Gets a value indicating whether the input refers to an output.
        /// </summary>
        public bool IsConnected
        {
            get { return this.member.ValueAsCmi != null && this.member.ValueAsCmi.ClassId != 0; }
        }
    }
}
