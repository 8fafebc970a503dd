// Stand-in for SharePoint's server object model (Microsoft.SharePoint.WebPartPages): the filter values connection.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.SharePoint.WebPartPages
{
    public interface IFilterValues
    {
        void SetConsumerParameters(ReadOnlyCollection<ConsumerParameter> parameters);
    }

    [Flags]
    public enum ConsumerParameterCapabilities
    {
        SupportsSingleValue = 1,
        SupportsMultipleValues = 2,
        SupportsAllValue = 4
    }

    public class ConsumerParameter
    {
        public ConsumerParameter(string name, ConsumerParameterCapabilities capabilities)
        {
            // The capabilities argument is ignored in this stub; SharePoint's ConsumerParameter
            // keeps it alongside the name.
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
