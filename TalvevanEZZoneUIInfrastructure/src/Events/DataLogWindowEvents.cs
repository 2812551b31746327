/*
 * Defines a Prism event whose payload carries a window title and a DataView, both set once in the
 * constructor and read-only afterward.
 */
using Microsoft.Practices.Prism.Events;
using System.Data;

namespace Talvevan.EZZone.UI.Infrastructure.Events
{
    public class DataLogWindowEvent : CompositePresentationEvent<DataLogWindowPayload>
    {
    }

    public class DataLogWindowPayload
    {
        public string Title { get; private set; }
        public DataView Data { get; private set; }
        public DataLogWindowPayload(string title, DataView data)
        {
            Title = title;
            Data = data;
        }
    }
}
