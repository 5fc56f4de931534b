using PriroVio;


namespace mp
{
    /// <summary>
    /// Staus of a moble phone message.
    /// </summary>
    public enum MessageStatus
    {
        NotSent = 0,
        Pending, // not set by client, server set after receipt and local status is sent
        Billed,
        Failed
    }

}
