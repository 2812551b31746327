using System;
using Talvevan.EZZone.Watbus;

namespace Talvevan.EZZone.UI.Infrastructure
{
    /// <summary>
    /// One member written during an import, for the import report: where it is, the value the
    /// device held before and the value taken from the file.
    /// </summary>
    public class ImportValues
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportValues"/> class. Both values start
        /// empty, so a member whose values are not recorded is reported with none.
        /// </summary>
        public ImportValues(int zone, DeviceType productType, int classId, int classNameId, int instanceId, int memberId)
        {
            Zone = zone;
            ProductType = productType;
            ClassId = classId;
            ClassNameId = classNameId;
            InstanceId = instanceId;
            MemberId = memberId;
            InitialValue = string.Empty;
            FileValue = string.Empty;
        }

        public int Zone { get; private set; }
        public DeviceType ProductType { get; private set; }
        public int ClassId { get; private set; }
        /// <summary>
        /// Text id of the class name.
        /// </summary>
        public int ClassNameId { get; private set; }
        public int InstanceId { get; private set; }
        public int MemberId { get; set; }
        /// <summary>
        /// The device's value before the import, as text.
        /// </summary>
        public String InitialValue { get; set; }
        /// <summary>
        /// The value from the file, as text.
        /// </summary>
        public String FileValue { get; set; }
        /// <summary>
        /// The profile id the imported profile was given.
        /// </summary>
        public int ProfileIndex { get; set; }
        /// <summary>
        /// The profile step index written.
        /// </summary>
        public int ProfileStepIndex { get; set; }
    }
}
