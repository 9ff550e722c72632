/*
 * A serializable inspect item whose constructor ignores index and sets nothing.
 */
using System.Runtime.Serialization;

namespace MelleTro.Model.Inspect
{
    [DataContract]
    class SystemResetItem : InspectItem
    {
        public SystemResetItem(int index)
        {
        }
    }
}
