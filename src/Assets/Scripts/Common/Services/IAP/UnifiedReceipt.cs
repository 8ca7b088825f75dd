namespace Assets.Scripts.Common.Services.IAP
{
    /// <summary>
    /// The store-independent receipt JSON that a purchased product carries.
    /// </summary>
    public class UnifiedReceipt
    {
        public string Payload;
        public string Store;
        public string TransactionID;
    }
}
