/*
 * Names two HTTP stacks and four priorities; Idle takes int.MinValue, below every other.
 */
namespace Microsoft.Maps.Network
{
    public enum HttpStack
    {
        Browser = 0,
        Client = 1
    }

    public enum NetworkPriority
    {
        High = 1000,
        Normal = 0,
        Low = -1000,
        Idle = int.MinValue
    }
}
